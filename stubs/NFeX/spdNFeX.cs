// Stand-in for the NF-e component NFeX.spdNFeX (a COM component that talks to the SEFAZ web services;
// neither is available here). Only the members NFeService calls. ConfigurarSoftwareHouse is the maker's
// licence check and always refuses (there is no licence). EnviarNFSincrono answers as SEFAZ would from the
// XML it is given: the batch processed (104) with the note authorised (100), its access key and a protocol
// number, and the authorised XML (nfeProc) written where NFeService.ConsultaXml reads it; an XML without a
// valid infNFe is refused (225) and a note of the other environment rejected (252). The DANFE calls write a
// small PDF naming the note.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace NFeX
{
    /// <summary>
    /// EnviarNFSincrono reads the first infNFe in the XML and checks that its Id is a 44-digit key
    /// and that its tpAmb matches Ambiente. It then builds protNFe and wraps it in retEnviNFe. The
    /// protocol number is "1", then the key's first two digits, the year and a ten-digit count
    /// taken from the clock plus a shared counter. The nfeProc it saves copies the NFe's children
    /// into the NFe namespace. Danfe lays out its lines in a five-object Helvetica PDF, escaping
    /// backslashes and parentheses, stripping accents and writing any other non-ASCII character as
    /// '?'.
    /// </summary>
    public class spdNFeX
    {
        private static readonly XNamespace Nfe = "http://www.portalfiscal.inf.br/nfe";
        private static int sequencia;

        public string CNPJ { get; set; }
        public string UF { get; set; }
        public string ArquivoServidoresHom { get; set; }
        public string ArquivoServidoresProd { get; set; }
        public string DiretorioEsquemas { get; set; }
        public string DiretorioLog { get; set; }
        public string DiretorioTemplates { get; set; }
        public string DiretorioXmlDestinatario { get; set; }
        public string DiretorioLogErro { get; set; }
        public string DiretorioTemporario { get; set; }
        public string DiretorioDownloads { get; set; }
        public string ModeloRetrato { get; set; }
        public string ModeloPaisagem { get; set; }
        public string VersaoManual { get; set; }
        public string HttpLibs { get; set; }
        public string CaminhoCertificado { get; set; }
        public string SenhaCertificado { get; set; }
        public string FraseContingencia { get; set; }
        public string FraseHomologacao { get; set; }
        public string CSRT { get; set; }
        public string IdCSRT { get; set; }
        public string LogotipoEmitente { get; set; }
        public bool AnexarDanfePDF { get; set; }
        public bool ValidarEsquemaAntesEnvio { get; set; }
        public bool ImprimirDuplicata { get; set; }
        public bool DanfeSimplificado { get; set; }
        public bool AtualizarArquivoServidores { get; set; }
        public bool ConexaoSegura { get; set; }
        public bool ImprimirVolume { get; set; }
        public int QtdeCopias { get; set; }
        public int InfCplMaxCol { get; set; }
        public int InfCplMaxRow { get; set; }
        public Ambiente Ambiente { get; set; } = Ambiente.akHomologacao;
        public ModoOperacaoNFe ModoOperacao { get; set; }

        /// <summary>The component maker's licence check: no licence is to be had here, so it refuses.</summary>
        public void ConfigurarSoftwareHouse(string cnpjSoftwareHouse, string tokenSoftwareHouse)
        {
            throw new InvalidOperationException("Componente NF-e: software house " + cnpjSoftwareHouse + " sem licença de uso válida!");
        }

        /// <summary>Sends enviNFe (synchronous) and returns the retEnviNFe XML.</summary>
        public string EnviarNFSincrono(string numeroLote, string xml, bool compactado)
        {
            XElement infNFe;
            try
            {
                infNFe = XDocument.Parse(xml).Descendants().FirstOrDefault(e => e.Name.LocalName == "infNFe");
            }
            catch (Exception)
            {
                infNFe = null;
            }
            var chave = ((string)infNFe?.Attribute("Id"))?.Replace("NFe", "");
            // Only the key format and tpAmb are checked here, so a note that passes them is
            // authorised without the signature, schema or business-rule checks that SEFAZ applies.
            if (chave == null || chave.Length != 44 || !chave.All(char.IsDigit))
                return Retorno("225", "Rejeição: Falha no Schema XML da NFe", null);

            var tpAmb = Campo(infNFe, "ide", "tpAmb");
            if (tpAmb != ((int)Ambiente).ToString())
                return Retorno("104", "Lote processado", Protocolo(tpAmb, chave, "252", "Rejeição: Ambiente informado diverge do Ambiente de recebimento", null));

            var nProt = "1" + chave.Substring(0, 2) + DateTime.Now.ToString("yy") + (DateTime.Now.Ticks / 10000000 % 10000000000 + System.Threading.Interlocked.Increment(ref sequencia)).ToString("0000000000");
            var protNFe = Protocolo(tpAmb, chave, "100", "Autorizado o uso da NF-e", nProt);
            var nfeProc = new XElement(Nfe + "nfeProc", new XAttribute("versao", "4.00"),
                new XElement(Nfe + "NFe", infNFe.Parent.Elements().Select(Renomeia)), protNFe);
            // the folders come with Windows separators, as the component's callers write them
            var arquivo = (DiretorioXmlDestinatario + "\\" + chave + "-nfe.xml").Replace('\\', Path.DirectorySeparatorChar);
            Directory.CreateDirectory(Path.GetDirectoryName(arquivo));
            File.WriteAllText(arquivo, nfeProc.ToString(SaveOptions.DisableFormatting));
            return Retorno("104", "Lote processado", protNFe);
        }

        public void ExportarPreverDanfe(string xml, string arquivoModelo, string caminhoPdf)
        {
            File.WriteAllBytes(caminhoPdf, Danfe(xml, "PREVIA - SEM VALOR FISCAL"));
        }

        public string ExportarDanfe(string numeroLote, string xml, string arquivoModelo, int formato, string caminhoPdf)
        {
            File.WriteAllBytes(caminhoPdf, Danfe(xml, null));
            return caminhoPdf;
        }

        private static XElement Renomeia(XElement elemento)
        {
            return new XElement(Nfe + elemento.Name.LocalName, elemento.Attributes(), elemento.Nodes().Select(n => n is XElement e ? Renomeia(e) : n));
        }

        private static string Campo(XElement raiz, string grupo, string nome)
        {
            return raiz?.Descendants().FirstOrDefault(e => e.Name.LocalName == grupo)?.Elements().FirstOrDefault(e => e.Name.LocalName == nome)?.Value;
        }

        private static XElement Protocolo(string tpAmb, string chave, string cStat, string xMotivo, string nProt)
        {
            return new XElement(Nfe + "protNFe", new XAttribute("versao", "4.00"),
                new XElement(Nfe + "infProt",
                    new XElement(Nfe + "tpAmb", tpAmb),
                    new XElement(Nfe + "verAplic", "SEFAZ-STANDIN"),
                    new XElement(Nfe + "chNFe", chave),
                    new XElement(Nfe + "dhRecbto", DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz")),
                    nProt == null ? null : new XElement(Nfe + "nProt", nProt),
                    new XElement(Nfe + "cStat", cStat),
                    new XElement(Nfe + "xMotivo", xMotivo)));
        }

        private string Retorno(string cStat, string xMotivo, XElement protNFe)
        {
            return new XElement(Nfe + "retEnviNFe", new XAttribute("versao", "4.00"),
                new XElement(Nfe + "tpAmb", (int)Ambiente),
                new XElement(Nfe + "verAplic", "SEFAZ-STANDIN"),
                new XElement(Nfe + "cStat", cStat),
                new XElement(Nfe + "xMotivo", xMotivo),
                new XElement(Nfe + "cUF", UF),
                new XElement(Nfe + "dhRecbto", DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz")),
                protNFe).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>A one-page PDF naming the note: number, series, access key, issuer, recipient and total.</summary>
        private static byte[] Danfe(string xml, string aviso)
        {
            var raiz = XDocument.Parse(xml).Root;
            var infNFe = raiz.Descendants().First(e => e.Name.LocalName == "infNFe");
            var linhas = new[]
            {
                "DANFE - Documento Auxiliar da Nota Fiscal Eletronica",
                aviso,
                "NF-e " + Campo(infNFe, "ide", "nNF") + " serie " + Campo(infNFe, "ide", "serie"),
                "Chave de acesso " + ((string)infNFe.Attribute("Id"))?.Replace("NFe", ""),
                "Protocolo " + raiz.Descendants().FirstOrDefault(e => e.Name.LocalName == "nProt")?.Value,
                "Emitente " + Campo(infNFe, "emit", "xNome") + " " + (Campo(infNFe, "emit", "CNPJ") ?? Campo(infNFe, "emit", "CPF")),
                "Destinatario " + Campo(infNFe, "dest", "xNome") + " " + (Campo(infNFe, "dest", "CNPJ") ?? Campo(infNFe, "dest", "CPF")),
                "Valor total " + Campo(infNFe, "ICMSTot", "vNF")
            }.Where(l => l != null).Select(RemoveAcentos);
            var texto = new StringBuilder("BT /F1 11 Tf 40 800 Td 14 TL\n");
            foreach (var linha in linhas)
                texto.Append('(').Append(linha.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '\n");
            texto.Append("ET");
            var objetos = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + Encoding.ASCII.GetByteCount(texto.ToString()) + " >>\nstream\n" + texto + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var posicoes = new int[objetos.Length];
            for (var i = 0; i < objetos.Length; i++)
            {
                posicoes[i] = Encoding.ASCII.GetByteCount(pdf.ToString());
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objetos[i]).Append("\nendobj\n");
            }
            var xref = Encoding.ASCII.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 ").Append(objetos.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (var posicao in posicoes)
                pdf.Append(posicao.ToString("0000000000")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objetos.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        private static string RemoveAcentos(string texto)
        {
            var semAcentos = new StringBuilder();
            foreach (var c in texto.Normalize(NormalizationForm.FormD))
                if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.NonSpacingMark)
                    semAcentos.Append(c < 128 ? c : '?');
            return semAcentos.ToString();
        }
    }
}
