// Stand-in for the NF-e component's dataset NFeDataSetX.spdNFeDataSetX (COM, not available here). Only the
// members NFeService calls. It keeps the "tag_ID=value" fields of the record, its items and parts (case-insensitive,
// the last write of a key wins) and turns them into the NF-e XML (LoteNFe): each field goes into the group of
// the layout its ID belongs to, and the access key (Id of infNFe, cDV) is computed from the identification fields.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace NFeDataSetX
{
    /// <summary>
    /// Incluir starts a record with an infNFe group at the bottom of a stack. The item, part and
    /// collection calls push and pop child groups, and closing a group that is not on top throws,
    /// so calls must nest. Salvar stores the bottom group of the stack. SetCampo splits its text at
    /// the first '=' and at the last '_' before it, so "nNF_B08=12" gives tag nNF, ID B08 and value
    /// 12. LoteNFe then walks each stored group, where an ID's letters and number choose its
    /// element path and the item's CST or CSOSN picks its ICMS, PIS or COFINS group.
    /// </summary>
    public class spdNFeDataSetX
    {
        private static readonly XNamespace Nfe = "http://www.portalfiscal.inf.br/nfe";

        // Tags the caller writes in another case than the layout.
        private static readonly Dictionary<string, string> TagsDoLeiaute = new Dictionary<string, string> { { "B10", "dhSaiEnt" }, { "N28a", "vICMSDeson" } };

        // Part name -> element and its parent inside the group that holds it.
        private static readonly Dictionary<string, string[]> Partes = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "autXML", new[] { "autXML", "" } }, { "NREF", new[] { "NFref", "ide" } }, { "LA18", new[] { "origComb", "prod/comb" } },
            { "DI", new[] { "DI", "prod" } }, { "ADI", new[] { "adi", "" } }, { "DetExport", new[] { "detExport", "prod" } },
            { "ExportInd", new[] { "exportInd", "" } }, { "VOL", new[] { "vol", "transp" } }, { "YA", new[] { "detPag", "pag" } },
            { "ZF", new[] { "defensivo", "agropecuario" } }, { "dup", new[] { "dup", "cobr" } }
        };

        // Order of the groups of infNFe in the layout.
        private static readonly string[] OrdemDoLeiaute = { "ide", "emit", "dest", "entrega", "autXML", "det", "total", "transp", "cobr", "pag", "infAdic", "exporta", "infRespTec", "agropecuario" };

        private readonly List<Grupo> registros = new List<Grupo>();
        private readonly Stack<Grupo> abertos = new Stack<Grupo>();

        public string DicionarioXML { get; set; }

        public void Incluir()
        {
            abertos.Clear();
            abertos.Push(new Grupo("infNFe"));
        }

        public void Salvar()
        {
            registros.Add(abertos.Last());
            abertos.Clear();
        }

        public void IncluirItem() => Abre("det");
        public void SalvarItem() => Fecha("det");
        public void IncluirParte(string parte) => Abre(parte);
        public void SalvarParte(string parte) => Fecha(parte);
        public void IncluirCobranca() => Abre("dup");
        public void SalvarCobranca() => Fecha("dup");

        /// <summary>"tag_ID=value" into the group open now.</summary>
        public void SetCampo(string campoIgualValor)
        {
            var igual = campoIgualValor.IndexOf('=');
            var chave = campoIgualValor.Substring(0, igual);
            var separador = chave.LastIndexOf('_');
            var campo = new Campo { Id = chave.Substring(separador + 1), Tag = chave.Substring(0, separador), Valor = campoIgualValor.Substring(igual + 1) };
            if (TagsDoLeiaute.TryGetValue(campo.Id, out var tag))
                campo.Tag = tag;
            var grupo = abertos.Peek();
            var existente = grupo.Entradas.OfType<Campo>().FirstOrDefault(c => string.Equals(c.Tag + "_" + c.Id, campo.Tag + "_" + campo.Id, StringComparison.OrdinalIgnoreCase));
            if (existente != null)
                existente.Valor = campo.Valor;
            else
                grupo.Entradas.Add(campo);
        }

        /// <summary>The batch (enviNFe) of the records saved, not signed.</summary>
        public string LoteNFe
        {
            get
            {
                return new XElement(Nfe + "enviNFe", new XAttribute("versao", "4.00"),
                    new XElement(Nfe + "idLote", "1"),
                    new XElement(Nfe + "indSinc", "1"),
                    registros.Select(r => new XElement(Nfe + "NFe", MontaInfNFe(r)))).ToString(SaveOptions.DisableFormatting);
            }
        }

        private void Abre(string nome)
        {
            var grupo = new Grupo(nome);
            abertos.Peek().Entradas.Add(grupo);
            abertos.Push(grupo);
        }

        private void Fecha(string nome)
        {
            if (!string.Equals(abertos.Peek().Nome, nome, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Parte " + nome + " não está aberta!");
            abertos.Pop();
        }

        private static XElement MontaInfNFe(Grupo registro)
        {
            var infNFe = new XElement(Nfe + "infNFe", new XAttribute("versao", "4.00"));
            Preenche(infNFe, registro, null);
            var filhos = infNFe.Elements().OrderBy(e => Array.IndexOf(OrdemDoLeiaute, e.Name.LocalName)).ToList();
            infNFe.ReplaceNodes(filhos);
            var ide = infNFe.Element(Nfe + "ide");
            var emit = infNFe.Element(Nfe + "emit");
            string valor(XElement pai, string nome) => pai?.Element(Nfe + nome)?.Value ?? "";
            var dhEmi = valor(ide, "dhEmi");
            var chave = valor(ide, "cUF").PadLeft(2, '0')
                        + (dhEmi.Length >= 7 ? dhEmi.Substring(2, 2) + dhEmi.Substring(5, 2) : "0000")
                        + (valor(emit, "CNPJ") + valor(emit, "CPF")).PadLeft(14, '0')
                        + valor(ide, "mod").PadLeft(2, '0') + valor(ide, "serie").PadLeft(3, '0') + valor(ide, "nNF").PadLeft(9, '0')
                        + valor(ide, "tpEmis") + valor(ide, "cNF").PadLeft(8, '0');
            if (Regex.IsMatch(chave, "^[0-9]{43}$"))
            {
                var digito = DigitoVerificador(chave);
                ide.SetElementValue(Nfe + "cDV", digito);
                infNFe.SetAttributeValue("Id", "NFe" + chave + digito);
            }
            return infNFe;
        }

        /// <summary>Check digit of the access key: modulus 11 with weights 2 to 9 from the right.</summary>
        private static int DigitoVerificador(string chave)
        {
            var soma = 0;
            for (int i = chave.Length - 1, peso = 2; i >= 0; i--, peso = peso == 9 ? 2 : peso + 1)
                soma += (chave[i] - '0') * peso;
            var resto = soma % 11;
            return resto < 2 ? 0 : 11 - resto;
        }

        private static void Preenche(XElement elemento, Grupo grupo, Grupo item)
        {
            foreach (var entrada in grupo.Entradas)
            {
                if (entrada is Campo campo)
                {
                    if (campo.Id == "A02" || campo.Id == "A03")
                        continue;
                    if (campo.Id == "H02")
                    {
                        elemento.SetAttributeValue("nItem", campo.Valor);
                        continue;
                    }
                    var caminho = grupo.Nome == "infNFe" ? CaminhoNoRegistro(campo.Id) : grupo.Nome == "det" ? CaminhoNoItem(campo.Id, grupo) : CaminhoNaParte(grupo.Nome, campo.Id);
                    Elemento(elemento, caminho).Add(new XElement(Nfe + campo.Tag, campo.Valor));
                }
                else
                {
                    var parte = (Grupo)entrada;
                    XElement filho;
                    if (parte.Nome == "det")
                    {
                        filho = new XElement(Nfe + "det");
                        var anterior = elemento.Elements(Nfe + "det").LastOrDefault();
                        if (anterior != null) anterior.AddAfterSelf(filho); else Elemento(elemento, "").Add(filho);
                    }
                    else
                    {
                        var mapa = Partes.TryGetValue(parte.Nome, out var m) ? m : new[] { parte.Nome, "" };
                        filho = new XElement(Nfe + mapa[0]);
                        Elemento(elemento, mapa[1]).Add(filho);
                    }
                    Preenche(filho, parte, parte.Nome == "det" ? parte : item);
                }
            }
        }

        private static XElement Elemento(XElement raiz, string caminho)
        {
            var atual = raiz;
            foreach (var nome in caminho.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var filho = atual.Elements(Nfe + nome).LastOrDefault();
                if (filho == null)
                    atual.Add(filho = new XElement(Nfe + nome));
                atual = filho;
            }
            return atual;
        }

        private static void Separa(string id, out string letras, out int numero)
        {
            var m = Regex.Match(id, "^([A-Z]+)([0-9]*)");
            letras = m.Groups[1].Value;
            numero = m.Groups[2].Value == "" ? 0 : int.Parse(m.Groups[2].Value);
        }

        private static string CaminhoNoRegistro(string id)
        {
            Separa(id, out var letras, out var n);
            switch (letras)
            {
                case "B": return "ide";
                case "C": return n >= 5 && n <= 16 ? "emit/enderEmit" : "emit";
                case "E": return n >= 5 && n <= 16 && id != "E16a" ? "dest/enderDest" : "dest";
                case "G": return "entrega";
                case "W": return n <= 16 ? "total/ICMSTot" : n <= 35 ? "total/IBSCBSTot" : n <= 49 ? "total/IBSCBSTot/gIBS" : "total/IBSCBSTot/gCBS";
                case "X": return n == 2 ? "transp" : n <= 10 ? "transp/transporta" : n <= 21 ? "transp/veicTransp" : "transp/reboque";
                case "Y": return "cobr/fat";
                case "Z": return "infAdic";
                case "ZA": return "exporta";
                case "ZD": return "infRespTec";
                case "ZF": return "agropecuario/guiaTransito";
                default: return letras;
            }
        }

        private static string CaminhoNoItem(string id, Grupo item)
        {
            Separa(id, out var letras, out var n);
            string valor(string campoId) => item.Entradas.OfType<Campo>().FirstOrDefault(c => c.Id == campoId)?.Valor ?? "";
            switch (letras)
            {
                case "I": return "prod";
                case "LA": return "prod/comb";
                case "M": return "imposto";
                case "N": return "imposto/ICMS/" + GrupoDoIcms(valor("N12"), valor("N12a"));
                case "NA": return "imposto/ICMSUFDest";
                case "O": return n == 6 ? "imposto/IPI" : "imposto/IPI/IPITrib";
                case "P": return "imposto/II";
                case "Q": return "imposto/PIS/PIS" + GrupoDePisCofins(valor("Q06"));
                case "R": return "imposto/PISST";
                case "S": return "imposto/COFINS/COFINS" + GrupoDePisCofins(valor("S06"));
                case "T": return "imposto/COFINSST";
                case "UB": return n <= 14 ? "imposto/IBSCBS" : "imposto/IBSCBS/gIBSCBS";
                default: return "";
            }
        }

        private static string CaminhoNaParte(string parte, string id)
        {
            Separa(id, out var letras, out var n);
            return string.Equals(parte, "NREF", StringComparison.OrdinalIgnoreCase) && n >= 10 ? "refNFP" : "";
        }

        private static string GrupoDoIcms(string cst, string csosn)
        {
            if (csosn != "")
                return "ICMSSN" + (new[] { "102", "103", "300", "400" }.Contains(csosn) ? "102" : csosn == "203" ? "202" : csosn);
            return "ICMS" + (new[] { "40", "41", "50" }.Contains(cst) ? "40" : cst);
        }

        private static string GrupoDePisCofins(string cst)
        {
            switch (cst)
            {
                case "01": case "02": return "Aliq";
                case "03": return "Qtde";
                case "04": case "05": case "06": case "07": case "08": case "09": return "NT";
                default: return "Outr";
            }
        }

        private class Campo
        {
            public string Id;
            public string Tag;
            public string Valor;
        }

        private class Grupo
        {
            public Grupo(string nome) { Nome = nome; }
            public string Nome;
            public List<object> Entradas = new List<object>();
        }
    }
}
