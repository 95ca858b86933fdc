/*
 * Builds, transmits and prints Brazilian electronic invoices (NF-e) for outgoing sales notes by
 * driving an NF-e component and its companion data-set component. InicializaComponente must run
 * first: it configures the environment, operating mode, certificate, folders and state, and
 * CarregaNota later reads NFe.ModoOperacao and NFe.Ambiente from that setup. CarregaNota then
 * walks one NotaFiscalDeSaidaBO through a fixed sequence of local functions. Each function writes
 * tagged 'name_code=value' fields into NFeDataSet and opens and saves nested parts for items,
 * references, imports and payments. GeraXml returns the resulting batch text, TransmiteNFe sends a
 * signed XML and deserializes the reply, and GeraDanfe and GeraDanfePreview render a PDF through
 * temporary files. Several optional blocks come from plain text files in the base NF-e folder
 * rather than from the note.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using NFeX;
using NFeDataSetX;
using System.Runtime.InteropServices;
using Domain.interfaces;
using Domain.ContabilidadeGerencial;
using Domain.Vendas;
using System.IO;
using System.Reflection;
using DataTransfer;
using Infra.TypeExtension;
using GRNFe.Services;
using DataAccess.Context;
using Infra.NFe.Conector;

namespace VeldeVik.localServices
{
    /// <summary>
    /// Each instance owns one NFe/NFeDataSet pair. Configuration set by InicializaComponente stays
    /// on NFe across calls. Fields written by CarregaNota accumulate in NFeDataSet between its own
    /// Incluir and Salvar.
    /// </summary>
    public class NFeService
    {
        /// <summary>
        /// Signs, transmits and renders. Its properties set in InicializaComponente also steer
        /// CarregaNota: ModoOperacao decides tpEmis and contingency, and Ambiente decides the
        /// homologation recipient name. ConsultaXml reads from its DiretorioXmlDestinatario.
        /// </summary>
        public NFeX.spdNFeX NFe { get; } = new NFeX.spdNFeX();
        /// <summary>
        /// Accumulates the note as 'tag_code=value' strings through SetCampo and exposes the
        /// generated batch as LoteNFe. Its DicionarioXML is set in InicializaComponente.
        /// </summary>
        public NFeDataSetX.spdNFeDataSetX NFeDataSet { get; } = new spdNFeDataSetX();
        /// <summary>
        /// Supplies the database name for the per-database folder, the system parameter that
        /// switches IBS/CBS output on, and the lookups of regular tax situations and classes by Id.
        /// </summary>
        private readonly IRepositorio repositorio;
        /// <summary>
        /// Used only to derive pMVAST_N19 from the ICMS base and the ICMS ST base, and only when
        /// the ST base mode is the value-added margin.
        /// </summary>
        private readonly IcmsService icmsService = new IcmsService();
        /// <summary>
        /// States whose contingency runs on SVC-AN. Any other state falls to SVC-RS in
        /// selecionaModoOperacao. Matching is an exact, case-sensitive comparison of the two-letter
        /// code.
        /// </summary>
        private static readonly List<string> estadosSvcNacional = new List<string>() { "AC", "AL", "AP", "MG", "PB", "RJ", "RS", "RR", "RO", "SC", "SE", "SP", "TO", "DF" };

        public NFeService(IRepositorio repositorio)
        {
            this.repositorio = repositorio;
        }

        /// <summary>
        /// This hour offset is appended to every date-time field. BaseUtcOffset ignores daylight
        /// saving, and the '00' format keeps the sign, so an offset of -3 hours yields '-03:00'.
        /// </summary>
        public string UtcOffset => string.Format("{0:00}:00", TimeZoneInfo.Local.BaseUtcOffset.Hours);

        /// <summary>
        /// Reads the configured base folder on every access and creates it when it is absent. A
        /// null parameter becomes an empty string, and Directory.CreateDirectory rejects an empty
        /// path with an ArgumentException.
        /// </summary>
        public string CaminhoBaseArquivosNFe
        {
            get
            {
                var path = DataAccess.Context.AppDataContext.Parameters.CaminhoArquivosNFe ?? "";
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Subfolder of the base folder named by repositorio.DatabaseName and created on demand.
        /// Logs, error logs, temporary files, downloads and recipient XMLs are kept per database,
        /// while schemas, templates, server lists and the certificate stay in the shared base
        /// folder.
        /// </summary>
        public string CaminhoEspecificoArquivosNFe
        {
            get
            {
                var path = CaminhoBaseArquivosNFe + "\\" + repositorio.DatabaseName;
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                return path;
            }
        }

        /// <summary>
        /// Version of the executing assembly. It is written to verProc_B27 as the version of the
        /// issuing application.
        /// </summary>
        public string CurrentAppVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString().Trim();

        /// <summary>
        /// Must run before CarregaNota and before any transmission or DANFE call, because those
        /// read the mode, environment, folders and certificate configured here. The environment
        /// comes from IsAmbienteNFeProducao alone, so every registration that is not production is
        /// set up for homologation.
        /// </summary>
        public void InicializaComponente(EmpresaBO empresa, InscricaoEstadualBO inscricaoEstadual)
        {
            NFe.ConfigurarSoftwareHouse("00000000000000", "TOKEN_SOFTWARE_HOUSE");
            NFe.Ambiente = inscricaoEstadual.IsAmbienteNFeProducao ? Ambiente.akProducao : Ambiente.akHomologacao;
            // The state passed here is the emitter's. When ModoNFe is not 'Normal', it decides
            // between SVC-AN and SVC-RS.
            NFe.ModoOperacao = selecionaModoOperacao(inscricaoEstadual.ModoNFe, inscricaoEstadual.Endereco.Municipio.Estado.Sigla);
            NFe.AnexarDanfePDF = true;
            NFe.ArquivoServidoresHom = CaminhoBaseArquivosNFe + "\\nfeServidoresHom.ini";
            NFe.ArquivoServidoresProd = CaminhoBaseArquivosNFe + "\\nfeServidoresProd.ini";
            NFe.CNPJ = empresa.CnpjCpf.DesformataCnpjCpf();
            NFe.DiretorioEsquemas = CaminhoBaseArquivosNFe + "\\Esquemas";
            // The log, error-log, temporary, download and recipient-XML folders use the
            // per-database path. Each read of CaminhoEspecificoArquivosNFe also creates that
            // folder when it is missing.
            NFe.DiretorioLog = CaminhoEspecificoArquivosNFe + "\\Log\\";
            NFe.DiretorioTemplates = CaminhoBaseArquivosNFe + "\\Templates";
            NFe.DiretorioXmlDestinatario = CaminhoEspecificoArquivosNFe + "\\XmlDestinatario";
            NFe.DiretorioLogErro = CaminhoEspecificoArquivosNFe + "\\LogErro";
            NFe.DiretorioTemporario = CaminhoEspecificoArquivosNFe + "\\Temporario";
            NFe.DiretorioDownloads = CaminhoEspecificoArquivosNFe + "\\Downloads";
            NFe.ModeloRetrato = CaminhoBaseArquivosNFe + "\\Templates\\Vm60\\Danfe\\Retrato.rtm";
            NFe.ModeloPaisagem = CaminhoBaseArquivosNFe + "\\Templates\\Vm60\\Danfe\\paisagem.rtm";
            // Two-letter code of the emitter's state, the same one used to pick the contingency
            // mode above.
            NFe.UF = inscricaoEstadual.Endereco.Municipio.Estado.Sigla;
            NFe.ValidarEsquemaAntesEnvio = true;
            NFe.ImprimirDuplicata = true;
            NFe.VersaoManual = "6.0";
            NFe.DanfeSimplificado = false;
            NFe.AtualizarArquivoServidores = true;
            NFe.ConexaoSegura = true;
            NFe.HttpLibs = "wininet,sbb";
            NFe.CaminhoCertificado = CaminhoBaseArquivosNFe + "\\DraleLia.pfx";
            NFe.SenhaCertificado = "SENHA_DO_CERTIFICADO";
            NFe.FraseContingencia = "DANFE em contingência";
            NFe.FraseHomologacao = "SEM VALOR FISCAL";
            NFe.QtdeCopias = 1;
            NFe.ImprimirVolume = true;
            NFe.ImprimirDuplicata = false;
            NFe.InfCplMaxCol = 68;
            NFe.InfCplMaxRow = 7;
            NFeDataSet.DicionarioXML = NFe.DiretorioTemplates + @"Conversor\NFeDataSets.xml";

            // The CSRT pair is taken from the emitter state's record for the active environment,
            // and only when that environment's CSRT value is present. When neither branch matches,
            // CSRT and IdCSRT are not assigned here. carregaManifestacao makes the same
            // environment choice for idCSRT_ZD08, but it keys on the id instead.
            if (inscricaoEstadual.IsAmbienteNFeHomologacao && inscricaoEstadual.Endereco.Municipio.Estado.CsrtNFeHomologacao != null)
            {
                NFe.CSRT = inscricaoEstadual.Endereco.Municipio.Estado.CsrtNFeHomologacao;
                NFe.IdCSRT = inscricaoEstadual.Endereco.Municipio.Estado.IdCsrtNFeHomologacao.ToString();
            }
            else if (inscricaoEstadual.IsAmbienteNFeProducao && inscricaoEstadual.Endereco.Municipio.Estado.CsrtNFeProducao != null)
            {
                NFe.CSRT = inscricaoEstadual.Endereco.Municipio.Estado.CsrtNFeProducao;
                NFe.IdCSRT = inscricaoEstadual.Endereco.Municipio.Estado.IdCsrtNFeProducao.ToString();
            }
        }

        /// <summary>
        /// Example: ModoNFe 'Normal' returns moNormal whatever the state. Any other value returns
        /// moSVCAN with state 'SP' and moSVCRS with 'PR'. The test against 'Normal' is exact, so
        /// any other spelling or casing counts as contingency.
        /// </summary>
        private ModoOperacaoNFe selecionaModoOperacao(string modoNFe, string siglaDoEstadoEmissor)
        {
            if (modoNFe == "Normal")
                return ModoOperacaoNFe.moNormal;
            if (estadosSvcNacional.Contains(siglaDoEstadoEmissor) == false)
                return ModoOperacaoNFe.moSVCRS;

            return ModoOperacaoNFe.moSVCAN;
        }

        /// <summary>
        /// Maps the operating mode to the tpEmis code written in the identification block. moNormal
        /// gives 1, moSVCAN gives 6, and every other mode, moSVCRS included, gives 7.
        /// </summary>
        private int selecionaTipoDeEmissao(ModoOperacaoNFe modoDeOperacao)
        {
            switch (modoDeOperacao)
            {
                case ModoOperacaoNFe.moNormal:
                    return 1;
                case ModoOperacaoNFe.moSVCAN:
                    return 6;
                default:
                    return 7;
            }
        }

        /// <summary>
        /// Writes one complete note into NFeDataSet in layout order. Identification, authorized
        /// readers, referenced notes, emitter, delivery place, recipient and totals come before the
        /// items. Volumes, billing, payment, freight, technical contact, additional data, export
        /// place and agricultural data come after them, and Salvar closes the record. The helpers
        /// are local functions that capture nota, cnpjCpfDoContabilista, itens, numeroDoItem and
        /// the import declarations. Any validation exception aborts the load before Salvar is
        /// reached.
        /// </summary>
        public void CarregaNota(NotaFiscalDeSaidaBO nota, string cnpjCpfDoContabilista = null)
        {
            void carregaIs() { }

            // Loaded first because both the per-item import blocks and the totals read it. Null
            // means DeclaracaoDeImportacao.txt is absent, and the totals treat that differently
            // from an empty list.
            var declaracoesDeImportacao = carregaDeclaracoesDeImportacao();
            // Opens the note record; every SetCampo below targets it until Salvar.
            NFeDataSet.Incluir();
            carregaIdentificacao();
            carregaContadorResponsavel();
            carregaNotasReferenciadas();
            carregaNotasComModelos();
            carregaEmitente();
            carregaLocalDeEntrega();
            carregaDestinatario();
            // Materialized before carregaTotalizadoresDaNfe because that local function reads
            // itens, and C# requires a captured local to be definitely assigned before the call.
            // The totals therefore come from the items' stored values, not from what the loop
            // below writes.
            var itens = nota.Itens.ToList();
            carregaTotalizadoresDaNfe();
            carregaIcmsDevidoAUFDestino();

            // One-based counter shared with the local functions. It is incremented before
            // carregaItem, so nItem_H02 starts at 1, and numeroDoItem - 1 picks the import
            // declaration for the same item.
            var numeroDoItem = 0;
            foreach (var item in itens)
            {
                // Each item is wrapped in IncluirItem/SalvarItem, and every per-item writer must
                // run inside that pair. Their order follows the item layout: product, export,
                // import, origin, ICMS, interstate partition, IPI, import tax, PIS, COFINS and
                // IBS/CBS.
                NFeDataSet.IncluirItem();
                numeroDoItem++;
                carregaItem(item);
                // DetExport.txt is read again for every item, so the same export data is attached
                // to each item of the note.
                carregaComercioExteriorDeExportacaoDiretaOuIndireta();
                // Declarations match items by position: item 1 uses declaration 0, and item 2 uses
                // declaration 1. A note with more items than declarations makes the list indexer
                // throw ArgumentOutOfRangeException.
                if (declaracoesDeImportacao != null && declaracoesDeImportacao.Any())
                {
                    carregaDeclaracaoDeImportacao(numeroDoItem - 1);
                }
                carregaOrigem(item);
                carregaIcms(item);
                carregaIcmsDevidoNaUfDoDestino(item);
                carregaIpi(item);
                if (declaracoesDeImportacao != null && declaracoesDeImportacao.Any())
                {
                    carregaTributoImpostoDeImportacao(numeroDoItem - 1);
                }
                carregaPis(item);
                carregaPisST(item);
                carregaCofins(item);
                carregaCofinsST(item);
                carregaIs();
                carregaIbsCbs(item);
                NFeDataSet.SalvarItem();
            }

            carregaVolumes();
            carregaDuplicatas();
            carregaPagamentos();
            carregaModalidadeDeFrete();
            carregaManifestacao();
            carregaInformacoesAdicionaisFiscoComplementos();
            carregaLocalDeExportacao();
            carregaDefensivos();
            // Closes the record opened by Incluir at the start of this method.
            NFeDataSet.Salvar();


            // Finalidade and IsConsumidorFinal are checked up front because both are written
            // through .Value below. cNF_B03 is a new random number from 1 to 99999998, since
            // Random.Next excludes the upper bound, so two loads of the same note get different
            // codes. Date-times carry the local hour offset, for example 'T14:30:00-03:00'.
            void carregaIdentificacao()
            {
                if (nota.Finalidade == null)
                    throw new Exception("Finalidade não informada!");

                if (nota.IsConsumidorFinal == null)
                    throw new Exception("Opção de consumidor final (sim/não) não realizada!");

                // Id_A03 is written empty and cDV_B23 as 0 below. This code computes neither the
                // access key nor its check digit.
                NFeDataSet.SetCampo("Id_A03=");
                NFeDataSet.SetCampo($"versao_A02=4.00");
                // cUF comes from the state record's Id, so that Id must be the state's IBGE
                // numeric code. carregaItem also writes the same Id as a two-digit origin state.
                NFeDataSet.SetCampo($"cUF_B02={nota.InscricaoEstadual.Endereco.Municipio.Estado.Id}");
                NFeDataSet.SetCampo($"cNF_B03={new Random().Next(1, 99999999)}");
                NFeDataSet.SetCampo("natOp_B04=" + nota.NaturezaDeOperacao.Descricao);
                NFeDataSet.SetCampo("mod_B06=55");
                NFeDataSet.SetCampo("serie_B07=" + nota.SerieNotaFiscal);
                NFeDataSet.SetCampo("nNF_B08=" + nota.NumeroNotaFiscal);
                NFeDataSet.SetCampo($"dhEmi_B09={nota.DataDeEmissao:yyyy-MM-dd'T'HH:mm:ss}{UtcOffset}");
                NFeDataSet.SetCampo($"dhsaient_B10={nota.DataDeSaida:yyyy-MM-dd'T'HH:mm:ss}{UtcOffset}");

                // The expected delivery date is optional and is written only when set.
                if (nota.DataPrevistaDeEntrega != null)                
                    NFeDataSet.SetCampo($"dPrevEntrega_B10a={nota.DataPrevistaDeEntrega:yyyy-MM-dd'T'HH:mm:ss}{UtcOffset}");

                NFeDataSet.SetCampo($"tpNF_B11={nota.TipoDeNotaFiscal}");
                NFeDataSet.SetCampo("idDest_B11a=" + retornaIdentificadorDeLocalDeDestino());
                NFeDataSet.SetCampo("cMunFG_B12=" + nota.InscricaoEstadual.Endereco.Municipio.CodigoIBGE);
                NFeDataSet.SetCampo("tpImp_B21=1");
                // tpEmis follows the component mode chosen in InicializaComponente, not the note:
                // 1 for normal, 6 for SVC-AN and 7 otherwise.
                NFeDataSet.SetCampo($"tpEmis_B22={selecionaTipoDeEmissao(NFe.ModoOperacao)}");
                NFeDataSet.SetCampo($"cDV_B23=0");
                // Only the exact text 'Produção' gives 1; every other value gives 2. This reads
                // AmbienteNFe, while the component environment was set from IsAmbienteNFeProducao,
                // so the two must agree.
                NFeDataSet.SetCampo($"tpAmb_B24={(nota.InscricaoEstadual.AmbienteNFe == "Produção" ? 1 : 2)}");
                NFeDataSet.SetCampo($"finNFe_B25={nota.Finalidade.Value}");
                NFeDataSet.SetCampo($"indFinal_B25a={nota.IsConsumidorFinal.Value}");
                NFeDataSet.SetCampo("procEmi_B26=0");
                NFeDataSet.SetCampo("verProc_B27=" + CurrentAppVersion);
                NFeDataSet.SetCampo($"indPres_B25b=9");
                NFeDataSet.SetCampo($"indIntermed_B25c=0");

                // Any contingency mode needs dhCont and xJust. A registration without a
                // contingency timestamp therefore stops the load, and the justification text is
                // fixed.
                if (NFe.ModoOperacao != ModoOperacaoNFe.moNormal)
                {
                    if (nota.InscricaoEstadual.DataEHoraContingencia == null)
                        throw new Exception("Data e hora da entrada em contingência não informada!");

                    NFeDataSet.SetCampo($"dhCont_B28={nota.InscricaoEstadual.DataEHoraContingencia.Value:yyyy-MM-dd'T'HH:mm:ss}{UtcOffset}");
                    NFeDataSet.SetCampo($"xJust_B29=Problemas de comunicação com a SEFAZ de origem.");
                }
            }

            // IBGE municipality codes start with the two-digit state code, so comparing the first
            // two characters separates intra-state from interstate operations. Example: recipient
            // 3550308 and emitter 3304557 give '35' against '33', hence '2'. Foreign clients
            // return '3' before any municipality is read.
            string retornaIdentificadorDeLocalDeDestino()
            {
                if (nota.Cliente.IsEstrangeiro)
                    return "3"; //Exterior

                if (nota.Cliente.Municipio.CodigoIBGE.Left(2) == nota.InscricaoEstadual.Endereco.Municipio.CodigoIBGE.Left(2))
                    return "1"; //Operação interna

                return "2"; //Operação interestadual
            }

            // Skipped when no accountant document is passed. A 14-character value is written as a
            // CNPJ and any other length as a CPF, with nothing stripped, so callers pass digits
            // only.
            void carregaContadorResponsavel()
            {
                if (cnpjCpfDoContabilista == null)
                    return;

                NFeDataSet.IncluirParte("autXML");
                NFeDataSet.SetCampo(cnpjCpfDoContabilista.Length == 14 ? "CNPJ_GA02=" + cnpjCpfDoContabilista : "CPF_GA03=" + cnpjCpfDoContabilista);
                NFeDataSet.SalvarParte("autXML");
            }

            // Each referenced note becomes its own NREF part holding only its access key. A null
            // or empty collection writes nothing.
            void carregaNotasReferenciadas()
            {
                if (nota.NotasReferenciadas != null && nota.NotasReferenciadas.Any())
                {
                    foreach (var item in nota.NotasReferenciadas)
                    {
                        NFeDataSet.IncluirParte("NREF");
                        NFeDataSet.SetCampo($"refNFe_BA02=" + item.ChaveDeAcesso);
                        NFeDataSet.SalvarParte("NREF");
                    }
                }
            }

            // Producer-note references come from NFProdutorReferenciada.txt, one 'tag=value' per
            // line. Tag names are ignored: only the text between the first and second '=' is kept,
            // and lines are grouped strictly in sevens. Example: 14 lines give two NREF parts,
            // while 10 lines give one and drop the last three. A line without '=' makes
            // tagValuePair[1] throw IndexOutOfRangeException.
            void carregaNotasComModelos()
            {
                if (!Directory.Exists(CaminhoBaseArquivosNFe))
                    return;

                if (!File.Exists(CaminhoBaseArquivosNFe + "\\NFProdutorReferenciada.txt"))
                    return;

                var fileLines = File.ReadAllLines(CaminhoBaseArquivosNFe + "\\NFProdutorReferenciada.txt");
                var equalSeparator = new char[] { '=' };
                var notas = new List<string>();
                var notasReferenciadas = new List<List<string>>();
                var counter = 0;
                foreach (var fileLine in fileLines)
                {
                    var tagValuePair = fileLine.Split(equalSeparator);
                    notas.Add(tagValuePair[1]);
                    counter++;
                    if (counter == 7)
                    {
                        counter = 0;
                        notasReferenciadas.Add(notas.ToList());
                        notas = new List<string>();
                    }
                }

                // Each group is mapped by position: cUF, AAMM, CPF, IE, mod, serie and nNF, in
                // that order.
                foreach (var item in notasReferenciadas)
                {
                    NFeDataSet.IncluirParte("NREF");
                    NFeDataSet.SetCampo($"cUF_BA11={item[0]}");
                    NFeDataSet.SetCampo($"AAMM_BA12={item[1]}");
                    NFeDataSet.SetCampo($"CPF_BA14={item[2]}");
                    NFeDataSet.SetCampo($"IE_BA15={item[3]}");
                    NFeDataSet.SetCampo($"mod_BA16={item[4]}");
                    NFeDataSet.SetCampo($"serie_BA17={item[5]}"); 
                    NFeDataSet.SetCampo($"nNF_BA18={item[6]}");
                    NFeDataSet.SalvarParte("NREF");
                }
            }

            // Each emitter address field written below is checked first, so a missing street,
            // number, district, city or CEP stops the load with a message naming it. A regime code
            // equal to the 'not defined' value is rejected. The country is fixed to Brazil (1058).
            void carregaEmitente()
            {
                if (nota.Empresa.CodigoRegimeTributario == Constants.VO.RegimeTributarioVO.NaoDefinido.Codigo)
                    throw new Exception("Regime tributário do emitente não informado!");

                if (string.IsNullOrEmpty(nota.InscricaoEstadual.Endereco.Logradouro))
                    throw new Exception("Endereço do emitente não contém o logradouro!");

                if (string.IsNullOrEmpty(nota.InscricaoEstadual.Endereco.Numero))
                    throw new Exception("Endereço do emitente não contém o número!");

                if (string.IsNullOrEmpty(nota.InscricaoEstadual.Endereco.Bairro))
                    throw new Exception("Endereço do emitente não contém o bairro!");

                if (string.IsNullOrEmpty(nota.InscricaoEstadual.Endereco.Municipio.Nome))
                    throw new Exception("Endereço do emitente não contém o município!");

                if (string.IsNullOrEmpty(nota.InscricaoEstadual.Endereco.Cep))
                    throw new Exception("Endereço do emitente não contém o CEP!");

                NFeDataSet.SetCampo($"CRT_C21={nota.Empresa.CodigoRegimeTributario}");
                NFeDataSet.SetCampo(nota.Empresa.IsJuridica ? $"CNPJ_C02=" + nota.Empresa.CnpjCpf.DesformataCnpjCpf() : $"CPF_C02a=" + nota.Empresa.CnpjCpf.DesformataCnpjCpf());
                NFeDataSet.SetCampo($"xNome_C03={nota.Empresa.RazaoSocial}");
                NFeDataSet.SetCampo($"xFant_C04={nota.Empresa.Nome}");
                NFeDataSet.SetCampo($"xLgr_C06={nota.InscricaoEstadual.Endereco.Logradouro}");
                NFeDataSet.SetCampo($"nro_C07={nota.InscricaoEstadual.Endereco.Numero}");
                NFeDataSet.SetCampo($"xBairro_C09={nota.InscricaoEstadual.Endereco.Bairro}");
                NFeDataSet.SetCampo($"cMun_C10={nota.InscricaoEstadual.Endereco.Municipio.CodigoIBGE}");
                NFeDataSet.SetCampo($"xMun_C11={nota.InscricaoEstadual.Endereco.Municipio.Nome}");
                NFeDataSet.SetCampo($"UF_C12={nota.InscricaoEstadual.Endereco.Municipio.Estado.Sigla}");
                NFeDataSet.SetCampo($"CEP_C13={nota.InscricaoEstadual.Endereco.Cep.RemoveNonNumericChars()}");
                NFeDataSet.SetCampo($"cPais_C14=1058");
                NFeDataSet.SetCampo($"xPais_C15=BRASIL");

                if (!string.IsNullOrEmpty(nota.Empresa.Telefone))
                    NFeDataSet.SetCampo($"fone_C16=" + nota.Empresa.Telefone.RemoveNonNumericChars());

                NFeDataSet.SetCampo($"IE_C17=" + nota.InscricaoEstadual.Numero.RemoveNonNumericChars());
            }

            // Foreign clients are identified by InscricaoMunicipal in idEstrangeiro instead of a
            // CNPJ or CPF. In homologation the recipient name is replaced by the fixed
            // homologation phrase, whatever the client is called.
            void carregaDestinatario()
            {
                if (nota.Cliente.IsEstrangeiro)
                    NFeDataSet.SetCampo("idEstrangeiro_E03a=" + nota.Cliente.InscricaoMunicipal);
                else
                    NFeDataSet.SetCampo(nota.Cliente.Juridica ? $"CNPJ_E02=" + nota.Cliente.Cnpj : $"CPF_E03=" + nota.Cliente.Cpf);

                NFeDataSet.SetCampo("xNome_E04=" + (NFe.Ambiente == Ambiente.akHomologacao ? "NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL" : nota.Cliente.Nome));

                if (string.IsNullOrEmpty(nota.Cliente.Logradouro))
                    throw new Exception("Endereço do destinatário não contém o logradouro!");

                NFeDataSet.SetCampo("xLgr_E06=" + nota.Cliente.Logradouro);

                if (string.IsNullOrEmpty(nota.Cliente.Numero))
                    throw new Exception("Endereço do destinatário não contém o número!");

                NFeDataSet.SetCampo("nro_E07=" + nota.Cliente.Numero);

                if (!string.IsNullOrEmpty(nota.Cliente.Complemento))
                    NFeDataSet.SetCampo("xCpl_E08=" + nota.Cliente.Complemento);

                if (string.IsNullOrEmpty(nota.Cliente.Bairro))
                    throw new Exception("Endereço do destinatário não contém o bairro!");

                NFeDataSet.SetCampo("xBairro_E09=" + nota.Cliente.Bairro);

                // The municipality is checked through IdMunicipio, and Municipio is then
                // dereferenced for the code, name and state.
                if (nota.Cliente.IdMunicipio == 0)
                    throw new Exception("Endereço do destinatário não contém o município!");

                NFeDataSet.SetCampo("cMun_E10=" + nota.Cliente.Municipio.CodigoIBGE);
                NFeDataSet.SetCampo("xMun_E11=" + nota.Cliente.Municipio.Nome);
                NFeDataSet.SetCampo("UF_E12=" + nota.Cliente.Municipio.Estado.Sigla);

                // The CEP is optional for the recipient, unlike the emitter, and is passed through
                // RemoveNonNumericChars.
                if (!string.IsNullOrEmpty(nota.Cliente.Cep))
                    NFeDataSet.SetCampo("CEP_E13=" + nota.Cliente.Cep.RemoveNonNumericChars());

                NFeDataSet.SetCampo("cPais_E14=" + nota.Cliente.Pais.CodigoRFB);
                NFeDataSet.SetCampo("xPais_E15=" + nota.Cliente.Pais.Nome);

                if (!string.IsNullOrEmpty(nota.Cliente.Telefone))
                    NFeDataSet.SetCampo("fone_E16=" + nota.Cliente.Telefone.RemoveNonNumericChars());

                // indIEDest is 1 when the client has a state registration, which is also written
                // to IE_E17, 2 when exempt and 9 otherwise. The registration check takes
                // precedence over the exemption flag.
                if (nota.Cliente.IsPossuiInscricaoEstadual)
                    NFeDataSet.SetCampo("IE_E17=" + nota.Cliente.InscricaoEstadual.RemoveNonNumericChars());

                if (nota.Cliente.IsPossuiInscricaoEstadual)
                    NFeDataSet.SetCampo($"indIEDest_E16a=1");
                else if (nota.Cliente.IsIsentoDeInscricaoEstadual)
                    NFeDataSet.SetCampo($"indIEDest_E16a=2");
                else
                    NFeDataSet.SetCampo($"indIEDest_E16a=9");

                // Whitespace-only e-mails are skipped; any other e-mail is cut to its first 60
                // characters.
                if (!string.IsNullOrWhiteSpace(nota.Cliente.EmailNFe))
                {
                    NFeDataSet.SetCampo("email_E19=" + nota.Cliente.EmailNFe.Left(60));
                }
            }

            // Runs only when both the id and the loaded entity are present; either one alone
            // writes nothing. It validates and writes like the recipient block, including the
            // homologation name, but has no foreign-identifier branch.
            void carregaLocalDeEntrega()
            {
                if (nota.IdLocalDeEntrega == null || nota.LocalDeEntrega == null)
                    return;

                NFeDataSet.SetCampo(nota.LocalDeEntrega.Juridica ? $"CNPJ_G02=" + nota.LocalDeEntrega.Cnpj : $"CPF_G02a=" + nota.LocalDeEntrega.Cpf);
                NFeDataSet.SetCampo($"xNome_G02b=" + (NFe.Ambiente == Ambiente.akHomologacao ? "NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL" : nota.LocalDeEntrega.Nome));

                if (string.IsNullOrEmpty(nota.LocalDeEntrega.Logradouro))
                    throw new Exception("Local de entrega não contém o logradouro!");

                NFeDataSet.SetCampo($"xLgr_G03=" + nota.LocalDeEntrega.Logradouro);

                if (string.IsNullOrEmpty(nota.LocalDeEntrega.Numero))
                    throw new Exception("Local de entrega não contém o número!");

                NFeDataSet.SetCampo("nro_G04=" + nota.LocalDeEntrega.Numero);

                if (!string.IsNullOrEmpty(nota.LocalDeEntrega.Complemento))
                {
                    NFeDataSet.SetCampo($"xCpl_G05=" + nota.LocalDeEntrega.Complemento);
                }

                if (string.IsNullOrEmpty(nota.LocalDeEntrega.Bairro))
                    throw new Exception("Local de entrega não contém o bairro!");

                NFeDataSet.SetCampo("xBairro_G06=" + nota.LocalDeEntrega.Bairro);

                if (nota.LocalDeEntrega.IdMunicipio == 0)
                    throw new Exception("Local de entrega não contém o município!");

                NFeDataSet.SetCampo("cMun_G07=" + nota.LocalDeEntrega.Municipio.CodigoIBGE);
                NFeDataSet.SetCampo($"xMun_G08=" + nota.LocalDeEntrega.Municipio.Nome);
                NFeDataSet.SetCampo($"UF_G09=" + nota.LocalDeEntrega.Municipio.Estado.Sigla);

                if (!string.IsNullOrEmpty(nota.LocalDeEntrega.Cep))
                    NFeDataSet.SetCampo("CEP_G10=" + nota.LocalDeEntrega.Cep.RemoveNonNumericChars());

                NFeDataSet.SetCampo($"cPais_G11=" + nota.LocalDeEntrega.Pais.CodigoRFB);
                NFeDataSet.SetCampo($"xPais_G12=" + nota.LocalDeEntrega.Pais.Nome);

                if (!string.IsNullOrEmpty(nota.LocalDeEntrega.Telefone))
                    NFeDataSet.SetCampo("fone_G13=" + nota.LocalDeEntrega.Telefone.RemoveNonNumericChars());

                if (!string.IsNullOrWhiteSpace(nota.LocalDeEntrega.EmailNFe))
                {
                    NFeDataSet.SetCampo("email_G14=" + nota.LocalDeEntrega.EmailNFe.Left(60));
                }

                if (nota.LocalDeEntrega.IsPossuiInscricaoEstadual)
                    NFeDataSet.SetCampo("IE_G15=" + nota.LocalDeEntrega.InscricaoEstadual.RemoveNonNumericChars());
            }

            // Returns null when the folder or DeclaracaoDeImportacao.txt is missing, and otherwise
            // the deserializer's result for all lines. The per-item steps skip null and empty
            // alike. The totals, however, use the plain net sum as vNF whenever the result is not
            // null.
            List<DeclaracaoDeImportacao> carregaDeclaracoesDeImportacao()
            {
                if (!Directory.Exists(CaminhoBaseArquivosNFe) || !File.Exists(CaminhoBaseArquivosNFe + "\\DeclaracaoDeImportacao.txt"))
                    return null;

                var fileLines = File.ReadAllLines(CaminhoBaseArquivosNFe + "\\DeclaracaoDeImportacao.txt");
                var declaracaoDeImportacaoService = new Infra.NFe.Services.DeclaracaoDeImportacaoDeserializer();

                return declaracaoDeImportacaoService.DesserializaDeclaracoes(fileLines);
            }

            // Writes the product group, with cProd set to the stock item's Id. An empty GTIN
            // becomes 'SEM GTIN' for both the commercial and the taxable EAN. Descriptions lose
            // line breaks and are trimmed, and xProd is then cut to 120 characters. A missing
            // stock item, NCM or output CFOP stops the load with the item number and description.
            void carregaItem(NotaFiscalDeSaidaBO.Item item)
            {
                NFeDataSet.SetCampo($"nItem_H02={numeroDoItem}");

                if (item.ItemDeEstoque == null)
                    throw new Exception($"Item {numeroDoItem} - {item.Especificacoes} sem código!");

                NFeDataSet.SetCampo($"cProd_I02={item.ItemDeEstoque.Id}");

                var gtin = string.IsNullOrEmpty(item.ItemDeEstoque.GTIN) ? "SEM GTIN" : item.ItemDeEstoque.GTIN;
                NFeDataSet.SetCampo("cEAN_I03=" + gtin);

                NFeDataSet.SetCampo("xProd_I04=" + item.Especificacoes.Replace("\n", " ").Replace("\r", " ").Trim().Truncate(120));

                if (!string.IsNullOrWhiteSpace(item.InformacoesAdicionais))
                {
                    NFeDataSet.SetCampo("infAdProd_V01=" + item.InformacoesAdicionais.Replace("\n", " ").Replace("\r", " ").Trim());
                }

                if (string.IsNullOrEmpty(item.ItemDeEstoque.CodigoNcm))
                    throw new Exception($"Item {numeroDoItem} - {item.Especificacoes} sem código NCM!");

                NFeDataSet.SetCampo("NCM_I05=" + item.ItemDeEstoque.CodigoNcm);

                if (!string.IsNullOrEmpty(item.ItemDeEstoque.Cest))
                {
                    NFeDataSet.SetCampo("CEST_I05c=" + item.ItemDeEstoque.Cest);
                }
                
                if (item.CodigoBeneficioFiscalUF != null)
                {
                    NFeDataSet.SetCampo("cBenef_I05f=" + item.CodigoBeneficioFiscalUF);
                }

                if (item.CfopSaida == null)
                    throw new Exception($"Item {numeroDoItem} - {item.Especificacoes} sem CFOP de saída!");
                
                NFeDataSet.SetCampo($"CFOP_I08={item.CfopSaida}");
                NFeDataSet.SetCampo("uCom_I09=" + item.UnidadeDeMedida.Abreviatura);
                // Decimals are formatted in the current culture and every comma is then swapped
                // for a dot. Quantities keep up to four decimals ('0.####' prints 2.5 as 2.5 and 3
                // as 3). Unit prices keep two to ten decimals ('0.00########' prints 10 as 10.00),
                // and totals keep exactly two.
                NFeDataSet.SetCampo("qCom_I10=" + item.Quantidade.ToString("0.####").Replace(",", "."));
                NFeDataSet.SetCampo($"vUnCom_I10a=" + item.ValorUnitario.ToString("0.00########").Replace(",", "."));
                NFeDataSet.SetCampo($"vProd_I11=" + item.ValorTotal.ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo("cEANTrib_I12=" + gtin);
                NFeDataSet.SetCampo("uTrib_I13=" + item.ItemDeEstoque.UnidadeDeMedidaTributavel.Abreviatura);
                NFeDataSet.SetCampo("qTrib_I14=" + item.QuantidadeTributavel.ToString("0.####").Replace(",", "."));
                NFeDataSet.SetCampo("vUnTrib_I14a=" + item.ValorUnitarioDeTributacao.ToString("0.00########").Replace(",", "."));
                NFeDataSet.SetCampo($"indTot_I17b=1");

                // Freight, insurance, discount and other expenses are written only when positive;
                // zero or negative values leave the tag out.
                if (item.ValorFrete > 0)
                    NFeDataSet.SetCampo($"vFrete_I15={item.ValorFrete.ToString("0.00").Replace(",", ".")}");

                if (item.ValorSeguro > 0)
                    NFeDataSet.SetCampo($"vSeg_I16={item.ValorSeguro.ToString("0.00").Replace(",", ".")}");

                if (item.ValorDesconto > 0)
                    NFeDataSet.SetCampo($"vDesc_I17={item.ValorDesconto.ToString("0.00").Replace(",", ".")}");

                if (item.ValorOutrasDespesas > 0)
                    NFeDataSet.SetCampo($"vOutro_I17a={item.ValorOutrasDespesas.ToString("0.00").Replace(",", ".")}");

                // vTotTrib is written for every item, even when it is zero.
                NFeDataSet.SetCampo($"vTotTrib_M02={item.ValorDosTributos.ToString("0.00").Replace(",", ".")}");
                
                // Items with an ANP code get the fuel group. For a return the consumption state is
                // the emitter's and the origin state the client's; for a sale it is the reverse.
                // LA18 is written only for non-returns: indImport is 0 when the stock origin is
                // '0' and 1 otherwise, the origin state Id has two digits (5 becomes '05'), and
                // the share is fixed at 100%.
                if (!string.IsNullOrWhiteSpace(item.ItemDeEstoque.InfoCombustivel?.CodigoAnp))
                {
                    var indImport = item.ItemDeEstoque.OrigemMercadoria == "0" ? "0" : "1";
                    var ufConsumo = nota.IsDevolucao ? nota.InscricaoEstadual.Endereco.Municipio.Estado.Sigla : nota.Cliente.Municipio.Estado.Sigla;
                    var ufOrigem = !nota.IsDevolucao ? nota.InscricaoEstadual.Endereco.Municipio.Estado.Id.ToString("00") : nota.Cliente.Municipio.Estado.Id.ToString("00");

                    NFeDataSet.SetCampo("cProdANP_LA02=" + item.ItemDeEstoque.InfoCombustivel.CodigoAnp);
                    NFeDataSet.SetCampo("descANP_LA03=" + item.ItemDeEstoque.InfoCombustivel.NomeAnp);
                    NFeDataSet.SetCampo("UFCons_LA06=" + ufConsumo);

                    if (!nota.IsDevolucao)
                    {
                        NFeDataSet.IncluirParte("LA18");
                        NFeDataSet.SetCampo("indImport_LA19=" + indImport);
                        NFeDataSet.SetCampo("cUFOrig_LA20=" + ufOrigem);
                        NFeDataSet.SetCampo("pOrig_LA21=100.00");
                        NFeDataSet.SalvarParte("LA18");
                    }
                }
            }

            // Writes one DI part with its additions nested inside. ADI parts are opened and saved
            // while DI is still open, and DI is saved last. Null fields are left out, and values
            // are written as the strings the deserializer produced. A null Adicoes collection
            // makes the foreach throw.
            void carregaDeclaracaoDeImportacao(int i)
            {
                var declaracaoDeImportacao = declaracoesDeImportacao[i];

                NFeDataSet.IncluirParte("DI");
                if (declaracaoDeImportacao.nDI != null)
                    NFeDataSet.SetCampo($"nDI_I19=" + declaracaoDeImportacao.nDI);

                if (declaracaoDeImportacao.dDI != null)
                    NFeDataSet.SetCampo($"dDI_I20=" + declaracaoDeImportacao.dDI);

                if (declaracaoDeImportacao.xLocDesemb != null)
                    NFeDataSet.SetCampo($"xLocDesemb_I21=" + declaracaoDeImportacao.xLocDesemb);

                if (declaracaoDeImportacao.UFDesemb != null)
                    NFeDataSet.SetCampo($"UFDesemb_I22=" + declaracaoDeImportacao.UFDesemb);

                if (declaracaoDeImportacao.dDesemb != null)
                    NFeDataSet.SetCampo($"dDesemb_I23=" + declaracaoDeImportacao.dDesemb);

                if (declaracaoDeImportacao.tpViaTransp != null)
                    NFeDataSet.SetCampo($"tpViaTransp_I23a=" + declaracaoDeImportacao.tpViaTransp);

                if (declaracaoDeImportacao.vAFRMM != null)
                    NFeDataSet.SetCampo($"vAFRMM_I23b=" + declaracaoDeImportacao.vAFRMM);

                if (declaracaoDeImportacao.tpIntermedio != null)
                    NFeDataSet.SetCampo($"tpIntermedio_I23c=" + declaracaoDeImportacao.tpIntermedio);

                if (declaracaoDeImportacao.CNPJ != null)
                    NFeDataSet.SetCampo($"CNPJ_I23d=" + declaracaoDeImportacao.CNPJ);

                if (declaracaoDeImportacao.UFTerceiro != null)
                    NFeDataSet.SetCampo($"UFTerceiro_I23e=" + declaracaoDeImportacao.UFTerceiro);

                if (declaracaoDeImportacao.cExportador != null)
                    NFeDataSet.SetCampo($"cExportador_I24=" + declaracaoDeImportacao.cExportador);

                foreach (var adicao in declaracaoDeImportacao.Adicoes)
                {
                    NFeDataSet.IncluirParte("ADI");

                    if (adicao.nAdicao != null)
                        NFeDataSet.SetCampo($"nAdicao_I26=" + adicao.nAdicao);

                    if (adicao.nSeqAdic != null)
                        NFeDataSet.SetCampo($"nSeqAdic_I27=" + adicao.nSeqAdic);

                    if (adicao.cFabricante != null)
                        NFeDataSet.SetCampo($"cFabricante_I28=" + adicao.cFabricante);

                    if (adicao.vDescDI != null)
                        NFeDataSet.SetCampo($"vDescDI_I29=" + adicao.vDescDI);

                    if (adicao.nDraw != null)
                        NFeDataSet.SetCampo($"nDraw_I29a=" + adicao.nDraw);

                    NFeDataSet.SalvarParte("ADI");
                }

                NFeDataSet.SalvarParte("DI");
            }

            // The null-conditional makes a missing stock item fail with the same origin message
            // instead of a NullReferenceException.
            void carregaOrigem(NotaFiscalDeSaidaBO.Item item)
            {
                if (item.ItemDeEstoque?.OrigemMercadoria == null)
                    throw new Exception($"Item {numeroDoItem} - {item.Especificacoes} sem origem da mercadoria!");

                NFeDataSet.SetCampo("orig_N11=" + item.ItemDeEstoque.OrigemMercadoria);
            }

            // Regime Normal and Simples Nacional com exceção write CST groups, and Simples
            // Nacional writes CSOSN groups. Any other regime code writes no ICMS fields for the
            // item.
            void carregaIcms(NotaFiscalDeSaidaBO.Item item)
            {
                if (nota.Empresa.CodigoRegimeTributario == Constants.VO.RegimeTributarioVO.RegimeNormal.Codigo ||
                    nota.Empresa.CodigoRegimeTributario == Constants.VO.RegimeTributarioVO.SimplesNacionalComExcecao.Codigo)
                {
                    carregaCstIcms();
                }
                else if (nota.Empresa.CodigoRegimeTributario == Constants.VO.RegimeTributarioVO.SimplesNacional.Codigo)
                {
                    carregaCsosn();
                }

                // The CST is required only under Regime Normal; under the exception regime a null
                // CST is written empty. The arms use 'var ... when' patterns because the codes are
                // runtime values, not constants. A CST that matches no arm leaves only CST_N12.
                void carregaCstIcms()
                {
                    if (item.CstIcms == null && nota.Empresa.CodigoRegimeTributario == Constants.VO.RegimeTributarioVO.RegimeNormal.Codigo)
                        throw new Exception($"Item {numeroDoItem} - {item.Especificacoes} sem código de situação tributária do ICMS!");

                    NFeDataSet.SetCampo($"CST_N12=" + item.CstIcms);

                    switch (item.CstIcms)
                    {
                        case var s when s == Constants.VO.CstIcmsVO.TributadaIntegralmente00.Codigo:
                        case var s1 when s1 == Constants.VO.CstIcmsVO.IcmsCobradoAnteriormentePorSubstituicao.Codigo:
                            // These CSTs require the base mode. The base, rate and owed amount are
                            // copied from the item with two decimals.
                            if (item.ModalidadeBcIcms == null)
                                throw new Exception($"Item {numeroDoItem} - {item.Especificacoes} sem modalidade de determinação da base de cálculo do ICMS!");

                            NFeDataSet.SetCampo($"modBC_N13=" + item.ModalidadeBcIcms);
                            NFeDataSet.SetCampo($"vBC_N15=" + item.ValorBcIcms.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"pICMS_N16=" + item.AliquotaIcms.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"vICMS_N17=" + item.ValorIcmsDevido.ToString("0.00").Replace(",", "."));
                            break;

                        // Single-phase fuel: the ICMS is the taxable quantity times the ad rem
                        // rate, rounded to cents. Example: 1000 × 0.1234 gives 123.40. A missing
                        // rate counts as 0 and gives a zero amount, and the rate is printed with
                        // four decimals.
                        case var s when s == Constants.VO.CstIcmsVO.TributacaoMonofasica02.Codigo:
                            var aliquotaAdRem = item.ItemDeEstoque?.InfoCombustivel?.AliquotaIcmsAdRem ?? 0;
                            var icmsMonofasico = decimal.Round(item.QuantidadeTributavel * aliquotaAdRem, 2);
                            NFeDataSet.SetCampo($"qBCMono_N37a=" + item.QuantidadeTributavel.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"adRemICMS_N38=" + aliquotaAdRem.ToString("0.0000").Replace(",", "."));
                            NFeDataSet.SetCampo($"vICMSMono_N39=" + icmsMonofasico.ToString("0.00").Replace(",", "."));
                            break;

                        // Own ICMS plus ST, with both base modes required. pMVAST is added only
                        // when the ST base mode is the value-added margin, and icmsService
                        // computes it from the two bases.
                        case var s when s == Constants.VO.CstIcmsVO.ComRedDaBcMaisCobCobradoAnteriormentePorSubstituicaoTributaria10.Codigo:
                            if (item.ModalidadeBcIcms == null)
                                throw new Exception($"Item {numeroDoItem} - {item.Especificacoes} sem modalidade de determinação da base de cálculo do ICMS!");

                            NFeDataSet.SetCampo($"modBC_N13=" + item.ModalidadeBcIcms);
                            NFeDataSet.SetCampo($"vBC_N15=" + item.ValorBcIcms.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"pICMS_N16=" + item.AliquotaIcms.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"vICMS_N17=" + item.ValorIcmsDevido.ToString("0.00").Replace(",", "."));

                            if (item.ModalidadeBcIcmsSt == null)
                                throw new Exception($"Item {numeroDoItem} - {item.Especificacoes} sem modalidade de determinação da base de cálculo do ICMS ST!");

                            NFeDataSet.SetCampo($"modBCST_N18=" + item.ModalidadeBcIcmsSt);
                            NFeDataSet.SetCampo($"vBCST_N21=" + item.ValorBcIcmsSt.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"pICMSST_N22=" + item.AliquotaIcmsSt.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"vICMSST_N23=" + item.ValorIcmsSt.ToString("0.00").Replace(",", "."));

                            if (item.ModalidadeBcIcmsSt != null && item.ModalidadeBcIcmsSt == Constants.VO.ModalidadeBcIcmsStVO.MargemValorAgregado.Codigo)
                            {
                                var percentualDeMargemDeValorAgregado = icmsService.CalculaPercentualDeMargemDeValorAgregado(item.ValorBcIcms, item.ValorBcIcmsSt);
                                NFeDataSet.SetCampo($"pMVAST_N19=" + percentualDeMargemDeValorAgregado.ToString("0.00").Replace(",", "."));
                            }

                            break;

                        // Reduced base: pRedBC comes straight from the item. The relief amount and
                        // reason are written only when the relieved value is non-zero.
                        case var s when s == Constants.VO.CstIcmsVO.ComRedDaBc20.Codigo:
                            if (item.ModalidadeBcIcms == null)
                                throw new Exception($"Item {numeroDoItem} - {item.Especificacoes} sem modalidade de determinação da base de cálculo do ICMS!");

                            NFeDataSet.SetCampo($"modBC_N13=" + item.ModalidadeBcIcms);
                            NFeDataSet.SetCampo($"pRedBC_N14=" + item.PercReducaoBcIcms.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"vBC_N15=" + item.ValorBcIcms.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"pICMS_N16=" + item.AliquotaIcms.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"vICMS_N17=" + item.ValorIcmsDevido.ToString("0.00").Replace(",", "."));

                            if (item.ValorIcmsDesonerado != 0)
                            {
                                NFeDataSet.SetCampo($"vICMSDESON_N28a=" + item.ValorIcmsDesonerado.ToString("0.00").Replace(",", "."));
                                NFeDataSet.SetCampo($"motDesICMS_N28=" + item.MotivoDesoneracaoIcms);
                            }
                            break;

                        // Only the ST fields are written here, without checking the ST base mode.
                        // Relief is keyed on a non-null reason, whereas CST 20 and the exempt
                        // codes key on a non-zero amount.
                        case var s when s == Constants.VO.CstIcmsVO.ComRedDaBc30.Codigo:
                            NFeDataSet.SetCampo($"modBCST_N18=" + item.ModalidadeBcIcmsSt);
                            NFeDataSet.SetCampo($"vBCST_N21=" + item.ValorBcIcmsSt.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"pICMSST_N22=" + item.AliquotaIcmsSt.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"vICMSST_N23=" + item.ValorIcmsSt.ToString("0.00").Replace(",", "."));

                            if (item.ModalidadeBcIcmsSt != null && item.ModalidadeBcIcmsSt == Constants.VO.ModalidadeBcIcmsStVO.MargemValorAgregado.Codigo)
                            {
                                var percentualDeMargemDeValorAgregado = icmsService.CalculaPercentualDeMargemDeValorAgregado(item.ValorBcIcms, item.ValorBcIcmsSt);
                                NFeDataSet.SetCampo($"pMVAST_N19=" + percentualDeMargemDeValorAgregado.ToString("0.00").Replace(",", "."));
                            }

                            if (item.MotivoDesoneracaoIcms != null)
                            {
                                NFeDataSet.SetCampo($"motDesICMS_N28=" + item.MotivoDesoneracaoIcms);
                                NFeDataSet.SetCampo($"vICMSDESON_N28a=" + item.ValorIcmsDesonerado.ToString("0.00").Replace(",", "."));
                            }
                            break;

                        // Exempt, non-taxed and suspended codes write only the relief pair, and
                        // only when the relieved amount is non-zero.
                        case var s when s == Constants.VO.CstIcmsVO.Isenta40.Codigo:
                        case var s1 when s1 == Constants.VO.CstIcmsVO.NaoTributada41.Codigo:
                        case var s2 when s2 == Constants.VO.CstIcmsVO.IcmsSuspenso50ou51sem.Codigo:
                            if (item.ValorIcmsDesonerado != 0)
                            {
                                NFeDataSet.SetCampo($"vICMSDESON_N28a=" + item.ValorIcmsDesonerado.ToString("0.00").Replace(",", "."));
                                NFeDataSet.SetCampo($"motDesICMS_N28=" + item.MotivoDesoneracaoIcms);
                            }
                            break;

                        // Deferral: the operation ICMS, deferral percentage and deferred amount
                        // are written next to the owed amount. modBC is optional here, and pRedBC
                        // keeps up to four decimals ('0.00##' prints 12.3456 as 12.3456 and 10 as
                        // 10.00).
                        case var s when s == Constants.VO.CstIcmsVO.IcmsSuspenso50ou51comRed.Codigo:
                            if (item.ModalidadeBcIcms != null)
                                NFeDataSet.SetCampo($"modBC_N13=" + item.ModalidadeBcIcms);

                            NFeDataSet.SetCampo($"pRedBC_N14=" + item.PercReducaoBcIcms.ToString("0.00##").Replace(",", "."));
                            NFeDataSet.SetCampo($"vBC_N15=" + item.ValorBcIcms.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"pICMS_N16=" + item.AliquotaIcms.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"vICMSOp_N16a=" + item.ValorIcms.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"pDif_N16b=" + item.PercDiferimentoIcms.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"vICMSDif_N16c=" + item.ValorIcmsDiferido.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"vICMS_N17=" + item.ValorIcmsDevido.ToString("0.00").Replace(",", "."));
                            break;

                        case var s when s == Constants.VO.CstIcmsVO.ICMSCobradoAnteriormenteComSubtituicao60.Codigo:
                            // For CST 60 the effective base reduction is derived from how far the
                            // calculation base sits below the item total. Example: total 1000,
                            // base 800 gives (200 / 1000) × 100 = 20.00.
                            var aliquotaDeAproveitamentoDeICMS = item.ValorTotal - item.ValorBcIcms;
                            // A zero total yields a 0 reduction instead of dividing by zero.
                            var percentualDeReducaoDeBcIcms = item.ValorTotal == 0 ? 0 : decimal.Round(((aliquotaDeAproveitamentoDeICMS / item.ValorTotal) * 100), 2);

                            // The retained ST base and rate come from the item. The substitute's
                            // own ICMS and the retained ICMS are fixed at 0.00, and the effective
                            // group repeats the item's base, rate and owed amount.
                            NFeDataSet.SetCampo($"vBCSTRet_N26=" + item.ValorBcIcmsSt.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"pST_N26a=" + item.AliquotaIcmsSt.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"vICMSSubstituto_N26b=" + 0.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"pRedBCEfet_N34=" + percentualDeReducaoDeBcIcms.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"vICMSSTRet_N27=" + 0.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"vBCEfet_N35=" + item.ValorBcIcms.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"pICMSEfet_N36=" + item.AliquotaIcms.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"vICMSEfet_N37=" + item.ValorIcmsDevido.ToString("0.00").Replace(",", "."));
                            break;

                        // Same ad rem rule as CST 02, but written to the retained-ICMS tags.
                        // Example: 500 units at 0.2000 give 100.00.
                        case var s when s == Constants.VO.CstIcmsVO.TributacaoMonofasica61.Codigo:
                            var aliquotaAdRemRet = item.ItemDeEstoque?.InfoCombustivel?.AliquotaIcmsAdRem ?? 0;
                            var icmsMonofasicoRet = decimal.Round(item.QuantidadeTributavel * aliquotaAdRemRet, 2);
                            NFeDataSet.SetCampo($"qBCMonoRet_N43a=" + item.QuantidadeTributavel.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"adRemICMSRet_N44=" + aliquotaAdRemRet.ToString("0.0000").Replace(",", "."));
                            NFeDataSet.SetCampo($"vICMSMonoRet_N45=" + icmsMonofasicoRet.ToString("0.00").Replace(",", "."));
                            break;

                        case var s when s == Constants.VO.CstIcmsVO.ComRedDaBcDoIcmsProprio70.Codigo:
                            // CST 70 uses the same derivation as CST 60. Example: total 1000, base
                            // 750 gives 25.00.
                            aliquotaDeAproveitamentoDeICMS = item.ValorTotal - item.ValorBcIcms;
                            percentualDeReducaoDeBcIcms = item.ValorTotal == 0 ? 0 : decimal.Round(((aliquotaDeAproveitamentoDeICMS / item.ValorTotal) * 100), 2);
                            if (item.ModalidadeBcIcms != null)
                                NFeDataSet.SetCampo($"modBC_N13=" + item.ModalidadeBcIcms);

                            NFeDataSet.SetCampo($"modBC_N13=" + item.ModalidadeBcIcms);
                            // pRedBC here is the derived percentage, not the item's
                            // PercReducaoBcIcms. The ST block that follows requires the ST base
                            // mode.
                            NFeDataSet.SetCampo($"pRedBC_N14=" + percentualDeReducaoDeBcIcms.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"vBC_N15=" + item.ValorBcIcms.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"pICMS_N16=" + item.AliquotaIcms.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"vICMS_N17=" + item.ValorIcmsDevido.ToString("0.00").Replace(",", "."));

                            if (item.ModalidadeBcIcmsSt == null)
                                throw new Exception($"Item {numeroDoItem} - {item.Especificacoes} sem modalidade de determinação da base de cálculo do ICMS ST!");

                            NFeDataSet.SetCampo($"modBCST_N18=" + item.ModalidadeBcIcmsSt);
                            NFeDataSet.SetCampo($"vBCST_N21=" + item.ValorBcIcmsSt.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"pICMSST_N22=" + item.AliquotaIcmsSt.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"vICMSST_N23=" + item.ValorIcmsSt.ToString("0.00").Replace(",", "."));

                            if (item.ModalidadeBcIcmsSt != null && item.ModalidadeBcIcmsSt == Constants.VO.ModalidadeBcIcmsStVO.MargemValorAgregado.Codigo)
                            {
                                var percentualDeMargemDeValorAgregado = icmsService.CalculaPercentualDeMargemDeValorAgregado(item.ValorBcIcms, item.ValorBcIcmsSt);
                                NFeDataSet.SetCampo($"pMVAST_N19=" + percentualDeMargemDeValorAgregado.ToString("0.00").Replace(",", "."));
                            }
                            break;

                        // The base mode is required. The ST block is added only when the ST amount
                        // is positive, so a CST 90 item with zero ST carries only its own ICMS.
                        case var s when s == Constants.VO.CstIcmsVO.Outras90.Codigo:
                            if (item.ModalidadeBcIcms == null)
                                throw new Exception($"Item {numeroDoItem} - {item.Especificacoes} sem modalidade de determinação da base de cálculo do ICMS!");

                            NFeDataSet.SetCampo($"modBC_N13=" + item.ModalidadeBcIcms);
                            NFeDataSet.SetCampo($"vBC_N15=" + item.ValorBcIcms.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"pICMS_N16=" + item.AliquotaIcms.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"vICMS_N17=" + item.ValorIcmsDevido.ToString("0.00").Replace(",", "."));

                            if (item.ValorIcmsSt > 0)
                            {
                                NFeDataSet.SetCampo($"modBCST_N18=" + item.ModalidadeBcIcmsSt);
                                NFeDataSet.SetCampo($"vBCST_N21=" + item.ValorBcIcmsSt.ToString("0.00").Replace(",", "."));
                                NFeDataSet.SetCampo($"pICMSST_N22=" + item.AliquotaIcmsSt.ToString("0.00").Replace(",", "."));
                                NFeDataSet.SetCampo($"vICMSST_N23=" + item.ValorIcmsSt.ToString("0.00").Replace(",", "."));

                                if (item.ModalidadeBcIcmsSt != null && item.ModalidadeBcIcmsSt == Constants.VO.ModalidadeBcIcmsStVO.MargemValorAgregado.Codigo)
                                {
                                    var percentualDeMargemDeValorAgregado = icmsService.CalculaPercentualDeMargemDeValorAgregado(item.ValorBcIcms, item.ValorBcIcmsSt);
                                    NFeDataSet.SetCampo($"pMVAST_N19=" + percentualDeMargemDeValorAgregado.ToString("0.00").Replace(",", "."));
                                }
                            }
                            break;

                    }
                }

                // The CSOSN is not checked for null. A null code is written empty, matches no arm
                // and leaves only CSOSN_N12a.
                void carregaCsosn()
                {
                    NFeDataSet.SetCampo($"CSOSN_N12a=" + item.Csosn);

                    switch (item.Csosn)
                    {
                        // 101 writes the credit rate and the credit value as 0 instead of
                        // computing them.
                        case var s1 when s1 == Constants.VO.CsosnVO.Tributada101.Codigo:
                            NFeDataSet.SetCampo($"pCredSN_N29=0");
                            NFeDataSet.SetCampo($"vCredICMSSN_N30=0");
                            break;

                        // These codes need no fields beyond the CSOSN itself.
                        case var s2 when s2 == Constants.VO.CsosnVO.TributadaComPermissaoDeCreditoComSt102.Codigo:
                        case var s3 when s3 == Constants.VO.CsosnVO.Tributada103.Codigo:
                        case var s1 when s1 == Constants.VO.CsosnVO.Isenta300.Codigo:
                        case var s4 when s4 == Constants.VO.CsosnVO.Imune400.Codigo:
                            break;

                        // 201 writes the ST fields without requiring the ST base mode.
                        case var s1 when s1 == Constants.VO.CsosnVO.ComCobrancaPorSt201.Codigo:
                            NFeDataSet.SetCampo($"modBCST_N18=" + item.ModalidadeBcIcmsSt);
                            NFeDataSet.SetCampo($"vBCST_N21=" + item.ValorBcIcmsSt.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"pICMSST_N22=" + item.AliquotaIcmsSt.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"vICMSST_N23=" + item.ValorIcmsSt.ToString("0.00").Replace(",", "."));

                            if (item.ModalidadeBcIcmsSt != null && item.ModalidadeBcIcmsSt == Constants.VO.ModalidadeBcIcmsStVO.MargemValorAgregado.Codigo)
                            {
                                var percentualDeMargemDeValorAgregado = icmsService.CalculaPercentualDeMargemDeValorAgregado(item.ValorBcIcms, item.ValorBcIcmsSt);
                                NFeDataSet.SetCampo($"pMVAST_N19=" + percentualDeMargemDeValorAgregado.ToString("0.00").Replace(",", "."));
                            }
                            break;
                        // 500 writes every retained-ST value as 0.00.
                        case var s1 when s1 == Constants.VO.CsosnVO.ICMSCobradoAnteriormenteComSubtituicao500.Codigo:
                            NFeDataSet.SetCampo($"vBCSTRet_N26=0.00");
                            NFeDataSet.SetCampo($"pST_N26a=0.00");
                            NFeDataSet.SetCampo($"vICMSSubstituto_N26b=0.00");
                            NFeDataSet.SetCampo($"vICMSSTRet_N27=0.00");
                            break;

                        // 900 writes the own-ICMS fields first and only then requires the ST base
                        // mode. A missing mode stops the load after those fields have already been
                        // set.
                        case var s1 when s1 == Constants.VO.CsosnVO.Outros900.Codigo:
                            NFeDataSet.SetCampo($"modBC_N13=" + item.ModalidadeBcIcms);
                            NFeDataSet.SetCampo($"pRedBC_N14=" + item.PercReducaoBcIcms.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"vBC_N15=" + item.ValorBcIcms.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"pICMS_N16=" + item.AliquotaIcms.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"vICMS_N17=" + item.ValorIcmsDevido.ToString("0.00").Replace(",", "."));

                            if (item.ModalidadeBcIcmsSt == null)
                                throw new Exception($"Item {numeroDoItem} - {item.Especificacoes} sem modalidade de determinação da base de cálculo do ICMS ST!");

                            NFeDataSet.SetCampo($"modBCST_N18=" + item.ModalidadeBcIcmsSt);
                            NFeDataSet.SetCampo($"vBCST_N21=" + item.ValorBcIcmsSt.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"pICMSST_N22=" + item.AliquotaIcmsSt.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"vICMSST_N23=" + item.ValorIcmsSt.ToString("0.00").Replace(",", "."));

                            if (item.ModalidadeBcIcmsSt != null && item.ModalidadeBcIcmsSt == Constants.VO.ModalidadeBcIcmsStVO.MargemValorAgregado.Codigo)
                            {
                                var percentualDeMargemDeValorAgregado = icmsService.CalculaPercentualDeMargemDeValorAgregado(item.ValorBcIcms, item.ValorBcIcmsSt);
                                NFeDataSet.SetCampo($"pMVAST_N19=" + percentualDeMargemDeValorAgregado.ToString("0.00").Replace(",", "."));
                            }

                            break;
                    }
                }
            }

            // IPI is written only when both the CST and the enquadramento code are present. The
            // base is the item total, the rate keeps four decimals and the amount two.
            void carregaIpi(NotaFiscalDeSaidaBO.Item item)
            {
                if (string.IsNullOrWhiteSpace(item.CstIpi) || string.IsNullOrWhiteSpace(item.CEnqIpi))
                    return;

                NFeDataSet.SetCampo("cEnq_O06=" + item.CEnqIpi);
                NFeDataSet.SetCampo("CST_O09=" + item.CstIpi);
                NFeDataSet.SetCampo("vBC_O10=" + item.ValorTotal.ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo("pIPI_O13=" + item.AliquotaIpi.ToString("0.0000").Replace(",", "."));
                NFeDataSet.SetCampo("vIPI_O14=" + item.ValorIpi.ToString("0.00").Replace(",", "."));
            }

            // Import-tax values come from the declaration at the item's position and are written
            // as strings without reformatting; null values are skipped.
            void carregaTributoImpostoDeImportacao(int i)
            {
                var declaracaoDeImportacao = declaracoesDeImportacao[i];
                if (declaracaoDeImportacao.Imposto.vBC != null)
                    NFeDataSet.SetCampo("vBC_P02=" + declaracaoDeImportacao.Imposto.vBC);

                if (declaracaoDeImportacao.Imposto.vDespAdu != null)
                    NFeDataSet.SetCampo("vDespAdu_P03=" + declaracaoDeImportacao.Imposto.vDespAdu);

                if (declaracaoDeImportacao.Imposto.vII != null)
                    NFeDataSet.SetCampo("vII_P04=" + declaracaoDeImportacao.Imposto.vII);

                if (declaracaoDeImportacao.Imposto.vIOF != null)
                    NFeDataSet.SetCampo("vIOF_P05=" + declaracaoDeImportacao.Imposto.vIOF);
            }

            // DetExport.txt holds 'tag=value' lines that are read into a dictionary. nDraw is
            // optional, but nRE, chNFe and qExport must be present or the indexer throws
            // KeyNotFoundException. A repeated tag makes Dictionary.Add throw ArgumentException.
            // ExportInd is nested inside DetExport and saved before it.
            void carregaComercioExteriorDeExportacaoDiretaOuIndireta()
            {
                if (!Directory.Exists(CaminhoBaseArquivosNFe))
                    return;

                if (!File.Exists(CaminhoBaseArquivosNFe + "\\DetExport.txt"))
                    return;

                var fileLines = File.ReadAllLines(CaminhoBaseArquivosNFe + "\\DetExport.txt");
                var equalSeparator = new char[] { '=' };
                var exportacao = new Dictionary<string, string>();

                foreach (var fileLine in fileLines)
                {
                    var tagValuePair = fileLine.Split(equalSeparator);
                    exportacao.Add(tagValuePair[0], tagValuePair[1]);
                }


                NFeDataSet.IncluirParte("DetExport");
                if (exportacao.ContainsKey("nDraw"))
                {
                    var nDraw = exportacao["nDraw"];
                    if (!string.IsNullOrWhiteSpace(nDraw))
                        NFeDataSet.SetCampo("nDraw_I51=" + nDraw);
                }

                NFeDataSet.IncluirParte("ExportInd");
                NFeDataSet.SetCampo("nRE_I53=" + exportacao["nRE"]);
                NFeDataSet.SetCampo("chNFe_I54=" + exportacao["chNFe"]);
                NFeDataSet.SetCampo("qExport_I55=" + exportacao["qExport"]);
                NFeDataSet.SalvarParte("ExportInd");
                NFeDataSet.SalvarParte("DetExport");
            }

            // A null PIS CST stops the load. Codes 01 and 02 use a percentage base and rate, and
            // 03 uses the quantity and a per-unit value. Codes 04 to 09 write only the CST, and
            // any other code falls back to the percentage layout.
            void carregaPis(NotaFiscalDeSaidaBO.Item item)
            {
                if (item.CstPis == null)
                    throw new Exception($"Item {numeroDoItem} - {item.Especificacoes} sem código de situação tributária do PIS!");

                switch (item.CstPis)
                {
                    case var s when s == Constants.VO.CstPisVO.AliquotaNormalOperacaoTributavel01.Codigo:
                    case var s1 when s1 == Constants.VO.CstPisVO.AliquotaNormalOperacaoTributavelNcmExterceoes02.Codigo:
                        NFeDataSet.SetCampo("CST_Q06=" + item.CstPis);
                        NFeDataSet.SetCampo("vBC_Q07=" + item.ValorBcPis.ToString("0.00").Replace(",", "."));
                        NFeDataSet.SetCampo("pPIS_Q08=" + item.AliquotaPis.ToString("0.00").Replace(",", "."));
                        NFeDataSet.SetCampo("vPIS_Q09=" + item.ValorPis.ToString("0.00").Replace(",", "."));
                        break;
                    case var s when s == Constants.VO.CstPisVO.CalculoPelaQuantidadeDeProdutos03.Codigo:
                        // The PIS rate per unit is derived back from the item's PIS value and
                        // quantity, rounded to four places. Example: 16.50 over 100 units gives
                        // 0.1650, written as 0.165 by the "0.####" format.
                        var aliquotaEmReais = item.Quantidade == 0 ? 0 : decimal.Round(item.ValorPis / item.Quantidade, 4);
                        NFeDataSet.SetCampo("CST_Q06=" + item.CstPis);
                        NFeDataSet.SetCampo("qBCProd_Q10=" + item.Quantidade.ToString("0.####").Replace(",", "."));
                        NFeDataSet.SetCampo("vAliqProd_Q11=" + aliquotaEmReais.ToString("0.####").Replace(",", "."));
                        NFeDataSet.SetCampo("vPIS_Q09=" + item.ValorPis.ToString("0.00").Replace(",", "."));
                        break;
                    case var s when s == Constants.VO.CstPisVO.OperacaoAliquotaZero06.Codigo:
                    case var s1 when s1 == Constants.VO.CstPisVO.OperacaoIsenta04.Codigo:
                    case var s2 when s2 == Constants.VO.CstPisVO.OperacaoSemIncidencia07.Codigo:
                    case var s3 when s3 == Constants.VO.CstPisVO.OperacaoComSuspensao05.Codigo:
                    case var s4 when s4 == Constants.VO.CstPisVO.OutrasOperacoesDeSaida08.Codigo:
                    case var s5 when s5 == Constants.VO.CstPisVO.ExigibilidadeSuspensaPisCobradoDeSubstituicaoTributaria09.Codigo:
                        NFeDataSet.SetCampo("CST_Q06=" + item.CstPis);
                        break;
                    default:
                        NFeDataSet.SetCampo("CST_Q06=" + item.CstPis);
                        NFeDataSet.SetCampo("vBC_Q07=" + item.ValorBcPis.ToString("0.00").Replace(",", "."));
                        NFeDataSet.SetCampo("pPIS_Q08=" + item.AliquotaPis.ToString("0.00").Replace(",", "."));
                        NFeDataSet.SetCampo("vPIS_Q09=" + item.ValorPis.ToString("0.00").Replace(",", "."));
                        break;
                }
            }

            void carregaPisST(NotaFiscalDeSaidaBO.Item item)
            {
                // PIS ST is written only when its amount is non-zero.
                if (item.ValorPisSt == 0)
                    return;

                NFeDataSet.SetCampo("vBC_R02=" + item.ValorBcPisSt.ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo("pPIS_R03=" + item.AliquotaPisSt.ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo("vPIS_R06=" + item.ValorPisSt.ToString("0.00").Replace(",", "."));
            }

            // Mirrors carregaPis for COFINS, with the same branches and null check. Under code 03
            // the per-unit value is derived the same way: 76.00 over 100 units gives 0.76.
            void carregaCofins(NotaFiscalDeSaidaBO.Item item)
            {
                if (item.CstCofins == null)
                    throw new Exception($"Item {numeroDoItem} - {item.Especificacoes} sem código de situação tributária da COFINS!");

                switch (item.CstCofins)
                {
                    case var s when s == Constants.VO.CstCofinsVO.AliquotaNormalCstTributaveis01.Codigo:
                    case var s1 when s1 == Constants.VO.CstCofinsVO.AliquotaNormalCstComSuspensao02.Codigo:
                        NFeDataSet.SetCampo("CST_S06=" + item.CstCofins);
                        NFeDataSet.SetCampo("vBC_S07=" + item.ValorBcCofins.ToString("0.00").Replace(",", "."));
                        NFeDataSet.SetCampo("pCOFINS_S08=" + item.AliquotaCofins.ToString("0.00").Replace(",", "."));
                        NFeDataSet.SetCampo("vCOFINS_S11=" + item.ValorCofins.ToString("0.00").Replace(",", "."));
                        break;
                    case var s when s == Constants.VO.CstCofinsVO.CalculoPelaQuantidadeDeProdutos03.Codigo:
                        var aliquotaEmReais = item.Quantidade == 0 ? 0 : decimal.Round(item.ValorCofins / item.Quantidade, 4);
                        NFeDataSet.SetCampo("CST_S06=" + item.CstCofins);
                        NFeDataSet.SetCampo("qBCProd_S09=" + item.Quantidade.ToString("0.####").Replace(",", "."));
                        NFeDataSet.SetCampo("vAliqProd_S10=" + aliquotaEmReais.ToString("0.####").Replace(",", "."));
                        NFeDataSet.SetCampo("vCOFINS_S11=" + item.ValorCofins.ToString("0.00").Replace(",", "."));
                        break;
                    case var s when s == Constants.VO.CstCofinsVO.OperacaoComAliqNula06.Codigo:
                    case var s1 when s1 == Constants.VO.CstCofinsVO.OperacaoIsentaDaContCofins04.Codigo:
                    case var s2 when s2 == Constants.VO.CstCofinsVO.OperacaoSemIncidenciaDaContCofins07.Codigo:
                    case var s3 when s3 == Constants.VO.CstCofinsVO.OperacaoComSuspensaoDaContCofins05.Codigo:
                    case var s4 when s4 == Constants.VO.CstCofinsVO.OutrasOperacoesCofins08.Codigo:
                    case var s5 when s5 == Constants.VO.CstCofinsVO.ExigibilidadSuspensaCofinsDetermSubstTrib09.Codigo:
                        NFeDataSet.SetCampo("CST_S06=" + item.CstCofins);
                        break;
                    default:
                        NFeDataSet.SetCampo("CST_S06=" + item.CstCofins);
                        NFeDataSet.SetCampo("vBC_S07=" + item.ValorBcCofins.ToString("0.00").Replace(",", "."));
                        NFeDataSet.SetCampo("pCOFINS_S08=" + item.AliquotaCofins.ToString("0.00").Replace(",", "."));
                        NFeDataSet.SetCampo("vCOFINS_S11=" + item.ValorCofins.ToString("0.00").Replace(",", "."));
                        break;
                }
            }

            void carregaCofinsST(NotaFiscalDeSaidaBO.Item item)
            {
                // COFINS ST is written only when its amount is non-zero.
                if (item.ValorCofinsSt == 0)
                    return;

                NFeDataSet.SetCampo("vBC_T02=" + item.ValorBcCofinsSt.ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo("pCOFINS_T03=" + item.AliquotaCofinsSt.ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo("vCOFINS_T06=" + item.ValorCofinsSt.ToString("0.00").Replace(",", "."));
            }

            // Output is switched on by the IBS_CBS_HABILITADO_NFE system parameter and needs
            // IbsCbs data on the item. When enabled, the CST and the classification are always
            // written. The other groups depend on flags of the tax situation and on which nullable
            // values are present.
            void carregaIbsCbs(NotaFiscalDeSaidaBO.Item item)
            {
                if (!repositorio.ParametrosDeSistema.ValorDeParametroAsBool("IBS_CBS_HABILITADO_NFE"))
                    return;

                var ibsCbs = item.IbsCbs;
                if (ibsCbs == null)
                    return;

                // Writes campo followed by the formatted value, and only when the value is
                // present, so optional IBS/CBS tags are simply left out when null.
                void setCampoSeInformado(string campo, decimal? valor, string formato)
                {
                    if (valor.HasValue)
                        NFeDataSet.SetCampo(campo + valor.Value.ToString(formato).Replace(",", "."));
                }

                NFeDataSet.SetCampo("CST_UB13=" + ibsCbs.SituacaoTributaria.Cst);
                NFeDataSet.SetCampo("cClassTrib_UB14=" + ibsCbs.ClasseTributaria.Codigo);

                // The full IBS/CBS group applies only when the situation is flagged IsIBSCBS.
                // vIBS_UB54a is written unconditionally through ValorIbs.Value, so ValorIbs must
                // be set for these situations or InvalidOperationException is thrown.
                if (ibsCbs.SituacaoTributaria.IsIBSCBS)
                {
                    setCampoSeInformado("vBC_UB16=", ibsCbs.ValorBcIbsCbs, "0.00");
                    setCampoSeInformado("pIBSUF_UB18=", ibsCbs.AliquotaIbsUf, "0.0000");
                    setCampoSeInformado("pDif_UB22=", ibsCbs.PercDiferimentoIbsUf, "0.0000");
                    setCampoSeInformado("vDif_UB23=", ibsCbs.ValorDiferimentoIbsUf, "0.00");
                    setCampoSeInformado("vDevTrib_UB25=", ibsCbs.ValorDevolucaoTributoIbsUf, "0.00");
                    setCampoSeInformado("pRedAliq_UB27=", ibsCbs.PercReducaoAliquotaIbsUf, "0.0000");
                    setCampoSeInformado("pAliqEfet_UB28=", ibsCbs.AliquotaEfetivaIbsUf, "0.0000");
                    setCampoSeInformado("vIBSUF_UB35=", ibsCbs.ValorIbsUf, "0.00");
                    setCampoSeInformado("pIBSMun_UB37=", ibsCbs.AliquotaIbsMunicipio, "0.0000");
                    setCampoSeInformado("pDif_UB41=", ibsCbs.PercDiferimentoIbsMunicipio, "0.0000");
                    setCampoSeInformado("vDif_UB42=", ibsCbs.ValorDiferimentoIbsMunicipio, "0.00");
                    setCampoSeInformado("vDevTrib_UB44=", ibsCbs.ValorDevolucaoTributoIbsMunicipio, "0.00");
                    setCampoSeInformado("pRedAliq_UB46=", ibsCbs.PercReducaoAliquotaIbsMunicipio, "0.0000");
                    setCampoSeInformado("pAliqEfet_UB47=", ibsCbs.AliquotaEfetivaIbsMunicipio, "0.0000");
                    setCampoSeInformado("vIBSMun_UB54=", ibsCbs.ValorIbsMunicipio, "0.00");
                    NFeDataSet.SetCampo("vIBS_UB54a=" + ibsCbs.ValorIbs.Value.ToString("0.00").Replace(",", "."));
                    setCampoSeInformado("pCBS_UB56=", ibsCbs.AliquotaCbs, "0.0000");
                    setCampoSeInformado("pDif_UB60=", ibsCbs.PercDiferimentoCbs, "0.0000");
                    setCampoSeInformado("vDif_UB61=", ibsCbs.ValorDiferimentoCbs, "0.00");
                    setCampoSeInformado("vDevTrib_UB63=", ibsCbs.ValorDevolucaoTributoCbs, "0.00");
                    setCampoSeInformado("pRedAliq_UB65=", ibsCbs.PercReducaoAliquotaCbs, "0.0000");
                    setCampoSeInformado("pAliqEfet_UB66=", ibsCbs.AliquotaEfetivaCbs, "0.0000");
                    setCampoSeInformado("vCBS_UB67=", ibsCbs.ValorCbs, "0.00");

                    // When a regular classification is present, the regular situation and class
                    // are reloaded from the repository by Id. A missing regular situation writes
                    // an empty CSTReg, and all six regular rates and values are read through
                    // .Value, so they must be set.
                    if (ibsCbs.ClasseTributariaRegular != null)
                    {
                        var situacaoTributariaRegular = ibsCbs.SituacaoTributariaRegular == null ? null : repositorio.SituacoesTributarias.ConsultaSituacaoTributaria(ibsCbs.SituacaoTributariaRegular.Id);
                        var classeTributariaRegular = repositorio.ClassesTributarias.ConsultaClasseTributaria(ibsCbs.ClasseTributariaRegular.Id);

                        NFeDataSet.SetCampo("CSTReg_UB69=" + situacaoTributariaRegular?.Cst);
                        NFeDataSet.SetCampo("cClassTribReg_UB70=" + classeTributariaRegular?.Codigo);
                        NFeDataSet.SetCampo("pAliqEfetRegIBSUF_UB71=" + ibsCbs.AliquotaRegularIbsUf.Value.ToString("0.00").Replace(",", "."));
                        NFeDataSet.SetCampo("vTribRegIBSUF_UB72=" + ibsCbs.ValorRegularIbsUf.Value.ToString("0.00").Replace(",", "."));
                        NFeDataSet.SetCampo("pAliqEfetRegIBSMun_UB72a=" + ibsCbs.AliquotaRegularIbsMunicipio.Value.ToString("0.00").Replace(",", "."));
                        NFeDataSet.SetCampo("vTribRegIBSMun_UB72b=" + ibsCbs.ValorRegularIbsMunicipio.Value.ToString("0.00").Replace(",", "."));
                        NFeDataSet.SetCampo("pAliqEfetRegCBS_UB72c=" + ibsCbs.AliquotaRegularCbs.Value.ToString("0.00").Replace(",", "."));
                        NFeDataSet.SetCampo("vTribRegCBS_UB72d=" + ibsCbs.ValorRegularCbs.Value.ToString("0.00").Replace(",", "."));
                    }
                }

                // The presumed-credit group needs its code. Each tax's percentage decides whether
                // its sub-block is written, and missing amounts in a written sub-block default to
                // 0.00.
                if (ibsCbs.CodigoCredPresOper != null)
                {
                    setCampoSeInformado("vBCCredPres_UB121=", ibsCbs.ValorBcCredPresOper, "0.00");
                    NFeDataSet.SetCampo("cCredPres_UB122=" + ibsCbs.CodigoCredPresOper);

                    if (ibsCbs.PercCredPresIbs.HasValue)
                    {
                        NFeDataSet.SetCampo("pCredPres_UB124=" + ibsCbs.PercCredPresIbs.Value.ToString("0.0000").Replace(",", "."));
                        NFeDataSet.SetCampo("vCredPres_UB125=" + (ibsCbs.ValorCredPresIbs ?? 0).ToString("0.00").Replace(",", "."));
                        NFeDataSet.SetCampo("vCredPresCondSus_UB126=" + (ibsCbs.ValorCredPresCondSusIbs ?? 0).ToString("0.00").Replace(",", "."));
                    }

                    if (ibsCbs.PercCredPresCbs.HasValue)
                    {
                        NFeDataSet.SetCampo("pCredPres_UB128=" + ibsCbs.PercCredPresCbs.Value.ToString("0.0000").Replace(",", "."));
                        NFeDataSet.SetCampo("vCredPres_UB129=" + (ibsCbs.ValorCredPresCbs ?? 0).ToString("0.00").Replace(",", "."));
                        NFeDataSet.SetCampo("vCredPresCondSus_UB130=" + (ibsCbs.ValorCredPresCondSusCbs ?? 0).ToString("0.00").Replace(",", "."));
                    }
                }

                // Each single-phase block is gated on its leading quantity or percentage. The
                // other values of the block are read through .Value and must be present whenever
                // the gate is.
                if (ibsCbs.QBcMonofasia.HasValue)
                {
                    NFeDataSet.SetCampo("qBCMono_UB85=" + ibsCbs.QBcMonofasia.Value.ToString("0.0000").Replace(",", "."));
                    NFeDataSet.SetCampo("adRemIBS_UB86=" + ibsCbs.AliquotaAdRemIbs.Value.ToString("0.0000").Replace(",", "."));
                    NFeDataSet.SetCampo("adRemCBS_UB87=" + ibsCbs.AliquotaAdRemCbs.Value.ToString("0.0000").Replace(",", "."));
                    NFeDataSet.SetCampo("vIBSMono_UB88=" + ibsCbs.ValorIbsMonofasico.Value.ToString("0.00").Replace(",", "."));
                    NFeDataSet.SetCampo("vCBSMono_UB89=" + ibsCbs.ValorCbsMonofasica.Value.ToString("0.00").Replace(",", "."));
                }

                if (ibsCbs.QBcMonofasiaRetencao.HasValue)
                {
                    NFeDataSet.SetCampo("qBCMonoReten_UB91=" + ibsCbs.QBcMonofasiaRetencao.Value.ToString("0.0000").Replace(",", "."));
                    NFeDataSet.SetCampo("adRemIBSReten_UB92=" + ibsCbs.AliquotaAdRemIbsRetencao.Value.ToString("0.0000").Replace(",", "."));
                    NFeDataSet.SetCampo("vIBSMonoReten_UB93=" + ibsCbs.ValorIbsMonofasicoRetencao.Value.ToString("0.00").Replace(",", "."));
                    NFeDataSet.SetCampo("adRemCBSReten_UB93a=" + ibsCbs.AliquotaAdRemCbsRetencao.Value.ToString("0.0000").Replace(",", "."));
                    NFeDataSet.SetCampo("vCBSMonoReten_UB93b=" + ibsCbs.ValorCbsMonofasicaRetencao.Value.ToString("0.00").Replace(",", "."));
                }

                if (ibsCbs.QBcMonofasiaRetida.HasValue)
                {
                    NFeDataSet.SetCampo("qBCMonoRet_UB95=" + ibsCbs.QBcMonofasiaRetida.Value.ToString("0.0000").Replace(",", "."));
                    NFeDataSet.SetCampo("adRemIBSRet_UB96=" + ibsCbs.AliquotaAdRemIbsRetida.Value.ToString("0.0000").Replace(",", "."));
                    NFeDataSet.SetCampo("vIBSMonoRet_UB97=" + ibsCbs.ValorIbsMonofasicoRetido.Value.ToString("0.00").Replace(",", "."));
                    NFeDataSet.SetCampo("adRemCBSRet_UB98=" + ibsCbs.AliquotaAdRemCbsRetida.Value.ToString("0.0000").Replace(",", "."));
                    NFeDataSet.SetCampo("vCBSMonoRet_UB98a=" + ibsCbs.ValorCbsMonofasicaRetida.Value.ToString("0.00").Replace(",", "."));
                }

                if (ibsCbs.PercDiferimentoIbsMonofasia.HasValue)
                {
                    NFeDataSet.SetCampo("pDifIBS_UB100=" + ibsCbs.PercDiferimentoIbsMonofasia.Value.ToString("0.0000").Replace(",", "."));
                    NFeDataSet.SetCampo("vIBSMonoDif_UB101=" + ibsCbs.ValorIbsMonofasicoDiferido.Value.ToString("0.00").Replace(",", "."));
                    NFeDataSet.SetCampo("pDifCBS_UB102=" + ibsCbs.PercDiferimentoCbsMonofasia.Value.ToString("0.0000").Replace(",", "."));
                    NFeDataSet.SetCampo("vCBSMonoDif_UB103=" + ibsCbs.ValorCbsMonofasicaDiferida.Value.ToString("0.00").Replace(",", "."));
                }

                // The item totals of single-phase IBS and CBS are written apart from the blocks
                // above, each one only when informed.
                setCampoSeInformado("vTotIBSMonoItem_UB104=", ibsCbs.ValorTotalIbsMonofasicoItem, "0.00");
                setCampoSeInformado("vTotCBSMonoItem_UB105=", ibsCbs.ValorTotalCbsMonofasicaItem, "0.00");

                // Credit transfer and the ZFM presumed credit are gated on the situation's flags.
                // Their values are read through .Value and must be set when the flags are on.
                if (ibsCbs.SituacaoTributaria.IsTransfCred)
                {
                    NFeDataSet.SetCampo("vIBS_UB107=" + ibsCbs.ValorIbsTransferido.Value.ToString("0.00").Replace(",", "."));
                    NFeDataSet.SetCampo("vCBS_UB108=" + ibsCbs.ValorCbsTransferido.Value.ToString("0.00").Replace(",", "."));
                }

                if (ibsCbs.SituacaoTributaria.IsCredPresIBSZFM)
                {
                    NFeDataSet.SetCampo("tpCredPresIBSZFM_UB133=" + ibsCbs.TipoCredPresIbsZfm);
                    NFeDataSet.SetCampo("vCredPresIBSZFM_UB134=" + ibsCbs.ValorCredPresIbsZfm.Value.ToString("0.00").Replace(",", "."));
                }
            }

            // Partition fields are written only for an interstate sale (state codes differ) from
            // an emitter outside Simples Nacional to a final consumer (IsConsumidorFinal 1) who is
            // a non-contributor. The destination share is fixed at 100%, and the FCP fields and
            // sender ICMS are 0.00.
            void carregaIcmsDevidoNaUfDoDestino(NotaFiscalDeSaidaBO.Item item)
            {
                var operacaoEhInterestadual = nota.Cliente.Municipio.Estado.Sigla != nota.InscricaoEstadual.Endereco.Municipio.Estado.Sigla;
                var isSimplesNacional = nota.Empresa.CodigoRegimeTributario == Constants.VO.RegimeTributarioVO.SimplesNacional.Codigo;
                if (!operacaoEhInterestadual || isSimplesNacional)
                    return;

                if (!nota.IsConsumidorFinal.HasValue || nota.IsConsumidorFinal.Value != 1 || !nota.Cliente.IsNaoContribuinteInscricaoEstadual)
                    return;

                NFeDataSet.SetCampo($"vBCUFDest_NA03=" + item.ValorBcIcmsUfDestino.ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo($"vBCFCPUFDest_NA04=" + "0.00");
                NFeDataSet.SetCampo($"pFCPUFDest_NA05=" + "0.00");
                NFeDataSet.SetCampo($"pICMSUFDest_NA07=" + item.AliquotaIcmsUfDestino.ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo($"pICMSInter_NA09=" + item.AliquotaIcmsInterestadual.ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo($"pICMSInterPart_NA11=" + 100.00.ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo($"vFCPUFDest_NA13=" + 0.00.ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo($"vICMSUFDest_NA15=" + item.ValorIcmsUfDestino.ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo($"vICMSUFRemet_NA17=" + "0.00");
            }

            // Computes the note totals from itens before any item is written. Without
            // DeclaracaoDeImportacao.txt, vNF is net value plus ST (CST 60 items excluded) minus
            // relieved ICMS; with the file, even an empty result, it is the net value alone.
            // Example: net 1000, ST 50 and relieved 20 give 1030.00 without the file and 1000.00
            // with it.
            void carregaTotalizadoresDaNfe()
            {
                var sumValorLiquido = itens.Sum(i => i.ValorLiquido);
                var somatoriaDoValorIcmsSt = itens.Where(i => i.CstIcms != Constants.VO.CstIcmsVO.ICMSCobradoAnteriormenteComSubtituicao60.Codigo).Sum(i => i.ValorIcmsSt);
                var somatoriaDoValorIcmsDesonerado = itens.Sum(i => i.ValorIcmsDesonerado);
                // vII is the sum of vII over all declarations, converted by ToDecimal, or 0 when
                // there are none.
                var valorDoIi = declaracoesDeImportacao == null || !declaracoesDeImportacao.Any() ? 0 : declaracoesDeImportacao.Sum(d => d.Imposto.vII.ToDecimal("."));
                var valorTotalDeProdutos = sumValorLiquido + somatoriaDoValorIcmsSt - somatoriaDoValorIcmsDesonerado;
                var somatoriaDaBaseDeCalculoDoIcms = declaracoesDeImportacao == null ? valorTotalDeProdutos : sumValorLiquido;

                NFeDataSet.SetCampo($"vBC_W03=" + itens.Sum(i => i.ValorBcIcms).ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo($"vICMS_W04=" + itens.Sum(i => i.ValorIcmsDevido).ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo($"vICMSDeson_W04a=" + itens.Sum(i => i.ValorIcmsDesonerado).ToString("0.00").Replace(",", "."));
                // The FCP totals here and the returned IPI further down are written through
                // 0.0.ToString(), which prints '0'.
                NFeDataSet.SetCampo($"vFCP_W04h=" + 0.0.ToString());
                // The ST base total keeps an item when its CST is not 60 or when it has a CSOSN.
                // The ST amount total drops every CST 60 item whatever its CSOSN.
                NFeDataSet.SetCampo($"vBCST_W05=" + itens.Where(i => i.CstIcms != Constants.VO.CstIcmsVO.ICMSCobradoAnteriormenteComSubtituicao60.Codigo || i.Csosn != null).Sum(i => i.ValorBcIcmsSt).ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo($"vST_W06=" + somatoriaDoValorIcmsSt.ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo($"vFCPST_W06a=" + 0.0.ToString());
                NFeDataSet.SetCampo($"vFCPSTRet_W06b=" + 0.0.ToString());

                // Single-phase totals recompute each item's ad rem ICMS with the same per-item
                // rounding as carregaCstIcms, so the total equals the sum of the printed item
                // values. Example: 100 × 0.1234 = 12.34 and 50.5 × 0.1234 = 6.23 (from 6.2317)
                // give 18.57, with a quantity of 150.50.
                var itensMonofasico = nota.Itens.Where(i => i.CstIcms == Constants.VO.CstIcmsVO.TributacaoMonofasica02.Codigo).ToList();
                if (itensMonofasico.Any())
                {
                    decimal qtdMonofasico = 0, totalIcmsMonofasico = 0;
                    foreach (var item in itensMonofasico)
                    {
                        var aliquotaAdRem = item.ItemDeEstoque?.InfoCombustivel?.AliquotaIcmsAdRem ?? 0;
                        qtdMonofasico += item.QuantidadeTributavel;
                        totalIcmsMonofasico += decimal.Round(item.QuantidadeTributavel * aliquotaAdRem, 2);
                    }
                    NFeDataSet.SetCampo($"qBCMono_W06b1=" + qtdMonofasico.ToString("0.00").Replace(",", "."));
                    NFeDataSet.SetCampo($"vICMSMono_W06c=" + totalIcmsMonofasico.ToString("0.00").Replace(",", "."));
                }

                // Same accumulation for CST 61 items, written to the retained single-phase totals.
                var itensMonofasicoRetencao = nota.Itens.Where(i => i.CstIcms == Constants.VO.CstIcmsVO.TributacaoMonofasica61.Codigo).ToList();
                if (itensMonofasicoRetencao.Any())
                {
                    decimal qtdMonofasico = 0, totalIcmsMonofasico = 0;
                    foreach (var item in itensMonofasicoRetencao)
                    {
                        var aliquotaAdRem = item.ItemDeEstoque?.InfoCombustivel?.AliquotaIcmsAdRem ?? 0;
                        qtdMonofasico += item.QuantidadeTributavel;
                        totalIcmsMonofasico += decimal.Round(item.QuantidadeTributavel * aliquotaAdRem, 2);
                    }
                    NFeDataSet.SetCampo($"qBCMonoRet_W06d1=" + qtdMonofasico.ToString("0.00").Replace(",", "."));
                    NFeDataSet.SetCampo($"vICMSMonoRet_W06e=" + totalIcmsMonofasico.ToString("0.00").Replace(",", "."));
                }

                NFeDataSet.SetCampo($"vProd_W07=" + itens.Sum(i => i.ValorTotal).ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo($"vFrete_W08=" + itens.Sum(i => i.ValorFrete).ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo($"vSeg_W09=" + itens.Sum(i => i.ValorSeguro).ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo($"vDesc_W10=" + itens.Sum(i => i.ValorDesconto).ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo($"vII_W11={valorDoIi:0.00}".Replace(",", "."));
                NFeDataSet.SetCampo($"vIPI_W12=" + itens.Sum(i => i.ValorIpi).ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo($"vIPIDevol_W12a=" + 0.0.ToString());
                NFeDataSet.SetCampo($"vPIS_W13=" + itens.Sum(i => i.ValorPis).ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo($"vCOFINS_W14=" + itens.Sum(i => i.ValorCofins).ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo($"vOutro_W15=" + itens.Sum(i => i.ValorOutrasDespesas).ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo($"vNF_W16=" + somatoriaDaBaseDeCalculoDoIcms.ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo($"vTotTrib_W16a=" + itens.Sum(i => i.ValorDosTributos).ToString("0.00").Replace(",", "."));

                // For an interstate sale to a final consumer who is a non-contributor, the
                // destination ICMS total is the net value times a fixed 8.5%, so net 1000 gives
                // 85.00. carregaIcmsDevidoAUFDestino, called next in CarregaNota, writes the same
                // three tags from the items' destination ICMS.
                var operacaoEhInterestadual = nota.Cliente.Municipio.Estado.Sigla != nota.InscricaoEstadual.Endereco.Municipio.Estado.Sigla;
                var contribuinteIsentoDoIcms = nota.Cliente.IsNaoContribuinteInscricaoEstadual;
                if (operacaoEhInterestadual && contribuinteIsentoDoIcms)
                {
                    if (nota.IsConsumidorFinal.HasValue)
                    {
                        if (nota.IsConsumidorFinal.Value == 1 && nota.Cliente.IsNaoContribuinteInscricaoEstadual)
                        {
                            var aliquotaHardRate = 8.5m / 100;
                            var icmsIntraEstadual = sumValorLiquido * aliquotaHardRate;

                            NFeDataSet.SetCampo($"vFCPUFDest_W04c=" + "0.00");
                            NFeDataSet.SetCampo($"vICMSUFDest_W04e=" + icmsIntraEstadual.ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"vICMSUFRemet_W04g=" + "0.00");
                        }
                    }
                }


                //ibscbs
                if (!repositorio.ParametrosDeSistema.ValorDeParametroAsBool("IBS_CBS_HABILITADO_NFE"))
                    return;
                // These totals come from the note's IBSCBSTot aggregate and need both the
                // parameter and IsPossuiIbsCbs. The parameter check returns after every other
                // total has been written. The base is 0.00 when no item has a situation flagged
                // IsIBSCBS.
                if (nota.IsPossuiIbsCbs)
                {
                    if (nota.Itens.Any(i => i.IbsCbs?.SituacaoTributaria != null && i.IbsCbs.SituacaoTributaria.IsIBSCBS))
                    {
                        NFeDataSet.SetCampo($"vBCIBSCBS_W35=" + nota.IBSCBSTot.VBCIBSCBS.ToString("0.00").Replace(",", "."));
                    }
                    else
                    {
                        NFeDataSet.SetCampo($"vBCIBSCBS_W35=" + "0.00");
                    }


                    NFeDataSet.SetCampo($"vDif_W38=" + nota.IBSCBSTot.GIBS.GIBSUF.VDif.ToString("0.00").Replace(",", "."));
                    NFeDataSet.SetCampo($"vDevTrib_W39=" + nota.IBSCBSTot.GIBS.GIBSUF.VDevTrib.ToString("0.00").Replace(",", "."));
                    NFeDataSet.SetCampo($"vIBSUF_W41=" + nota.IBSCBSTot.GIBS.GIBSUF.VIBSUF.ToString("0.00").Replace(",", "."));

                    NFeDataSet.SetCampo($"vDif_W43=" + nota.IBSCBSTot.GIBS.GIBSMun.VDif.ToString("0.00").Replace(",", "."));
                    NFeDataSet.SetCampo($"vDevTrib_W44=" + nota.IBSCBSTot.GIBS.GIBSMun.VDevTrib.ToString("0.00").Replace(",", "."));
                    NFeDataSet.SetCampo($"vIBSMun_W46=" + nota.IBSCBSTot.GIBS.GIBSMun.VIBSMun.ToString("0.00").Replace(",", "."));
                    NFeDataSet.SetCampo($"vIBS_W47=" + nota.IBSCBSTot.GIBS.VIBS.ToString("0.00").Replace(",", "."));
                    NFeDataSet.SetCampo($"vCredPres_W48=" + nota.IBSCBSTot.GIBS.VCredPres.ToString("0.00").Replace(",", "."));
                    NFeDataSet.SetCampo($"vCredPresCondSus_W49=" + nota.IBSCBSTot.GIBS.VCredPresCondSus.ToString("0.00").Replace(",", "."));

                    NFeDataSet.SetCampo($"vDif_W53=" + nota.IBSCBSTot.GCBS.VDif.ToString("0.00").Replace(",", "."));
                    NFeDataSet.SetCampo($"vDevTrib_W54=" + nota.IBSCBSTot.GCBS.VDevTrib.ToString("0.00").Replace(",", "."));
                    NFeDataSet.SetCampo($"vCBS_W56=" + nota.IBSCBSTot.GCBS.VCBS.ToString("0.00").Replace(",", "."));
                    NFeDataSet.SetCampo($"vCredPres_W56a=" + nota.IBSCBSTot.GCBS.VCredPres.ToString("0.00").Replace(",", "."));
                    NFeDataSet.SetCampo($"vCredPresCondSus_W56b=" + nota.IBSCBSTot.GCBS.VCredPresCondSus.ToString("0.00").Replace(",", "."));
                }
            }

            // Writes the destination partition totals as the sum of the items' ValorIcmsUfDestino,
            // under the same interstate, final-consumer and non-contributor conditions. The FCP
            // and the sender share are written as 0.00.
            void carregaIcmsDevidoAUFDestino()
            {
                var operacaoEhInterestadual = nota.Cliente.Municipio.Estado.Sigla != nota.InscricaoEstadual.Endereco.Municipio.Estado.Sigla;
                if (operacaoEhInterestadual)
                {
                    if (nota.IsConsumidorFinal.HasValue)
                    {
                        if (nota.IsConsumidorFinal.Value == 1 && nota.Cliente.IsNaoContribuinteInscricaoEstadual)
                        {
                            NFeDataSet.SetCampo($"vFCPUFDest_W04c=" + "0.00");
                            NFeDataSet.SetCampo($"vICMSUFDest_W04e=" + nota.Itens.Sum(i => i.ValorIcmsUfDestino).ToString("0.00").Replace(",", "."));
                            NFeDataSet.SetCampo($"vICMSUFRemet_W04g=" + "0.00");
                        }
                    }
                }
            }

            // Each volume is its own VOL part. Quantity and weights are optional, weights print
            // with three decimals, and the species is written even when null.
            void carregaVolumes()
            {
                foreach (var volume in nota.Volumes)
                {
                    NFeDataSet.IncluirParte("VOL");

                    if (volume.Quantidade != null)
                        NFeDataSet.SetCampo($"qVol_X27={volume.Quantidade.Value}");

                    NFeDataSet.SetCampo("esp_X28=" + volume.Especie);

                    if (volume.PesoLiquido != null)
                        NFeDataSet.SetCampo("pesoL_X31=" + volume.PesoLiquido.Value.ToString("0.000").Replace(",", "."));

                    if (volume.PesoBruto != null)
                        NFeDataSet.SetCampo("pesoB_X32=" + volume.PesoBruto.Value.ToString("0.000").Replace(",", "."));

                    NFeDataSet.SalvarParte("VOL");
                }
            }

            // No billing group is written when there are no installments, or when there is exactly
            // one and it falls due on the emission date. vOrig and vLiq are principal plus
            // retentions over all installments, minus the items' relieved ICMS. Example: 500 + 0
            // and 500 + 20 with 30 relieved give 990.00, while the installments still print 500.00
            // and 520.00.
            void carregaDuplicatas()
            {
                if (nota.Duplicatas == null || !nota.Duplicatas.Any())
                    return;

                var temApenasUmaParcelaComPagamentoIncluso = nota.Duplicatas.Count == 1;
                var vencimentoDaPrimeiraParcelaEhHoje = nota.Duplicatas.First().DataVencimento.Date == nota.DataDeEmissao.Date;
                if (temApenasUmaParcelaComPagamentoIncluso && vencimentoDaPrimeiraParcelaEhHoje)
                    return;

                var icmsDesonerado = nota.Itens.Sum(i => i.ValorIcmsDesonerado);
                var valorOriginal = nota.Duplicatas.Sum(d => d.ValorPrincipal + d.ValorDasRetencoes) - icmsDesonerado;

                NFeDataSet.SetCampo($"nFat_Y03=" + nota.NumeroNotaFiscal);
                NFeDataSet.SetCampo($"vOrig_Y04=" + valorOriginal.ToString("0.00").Replace(",", "."));
                NFeDataSet.SetCampo($"vDesc_Y05=" + 0.0.ToString());
                NFeDataSet.SetCampo($"vLiq_Y06=" + valorOriginal.ToString("0.00").Replace(",", "."));

                foreach (var duplicata in nota.Duplicatas)
                {
                    NFeDataSet.IncluirCobranca();
                    // Parcel numbers go through ToInt and are zero-padded to three digits, so '2'
                    // prints as '002'.
                    NFeDataSet.SetCampo($"nDup_Y08={duplicata.NumeroParcela.ToInt():000}");
                    NFeDataSet.SetCampo($"dVenc_Y09={duplicata.DataVencimento:yyyy-MM-dd}");
                    NFeDataSet.SetCampo($"vDup_Y10=" + (duplicata.ValorPrincipal + duplicata.ValorDasRetencoes).ToString("0.00").Replace(",", "."));
                    NFeDataSet.SalvarCobranca();
                }
            }

            // One YA payment is always written. A cash sale uses type 14 and the net value minus
            // relieved ICMS. Returns, adjustments and notes with any CFOP 5934 or 6934 item use
            // type 90 and 0.00. Example: net 1000 with 30 relieved pays 970.00.
            void carregaPagamentos()
            {
                var isAVista = isNotaAVista();
                var codigoDoTipoDePagamento = isAVista ? 14 : 90;
                var valorDoPagamento = isAVista ? nota.ValorLiquido - nota.Itens.Sum(i => i.ValorIcmsDesonerado) : 0;
                NFeDataSet.IncluirParte("YA");
                NFeDataSet.SetCampo($"tPag_YA02={codigoDoTipoDePagamento}");
                NFeDataSet.SetCampo($"vPag_YA03=" + valorDoPagamento.ToString("0.00").Replace(",", "."));
                NFeDataSet.SalvarParte("YA");

                bool isNotaAVista()
                {
                    if (nota.Finalidade == Constants.VO.FinalidadeDeNFeVO.Devolucao.Codigo)
                        return false;

                    if (nota.Finalidade == Constants.VO.FinalidadeDeNFeVO.Ajuste.Codigo)
                        return false;

                    if (nota.Itens.Any(i => i.CfopSaida == 5934 || i.CfopSaida == 6934))
                        return false;

                    return true;
                }
            }

            // The freight mode is required and always written. The 'no transport' code returns
            // right after it, so carrier and vehicle data are ignored in that case. The carrier
            // address is written only when both street and number exist, joined by a space. Plates
            // lose their dashes, so 'ABC-1234' becomes 'ABC1234'.
            void carregaModalidadeDeFrete()
            {
                if (nota.ModalidadeFrete == null)
                    throw new Exception("Modalidade de transporte não informada!");

                NFeDataSet.SetCampo($"modFrete_X02={nota.ModalidadeFrete.Value}");

                if (nota.ModalidadeFrete == Constants.VO.ModalidadeFreteVO.SemOcorrenciaDeTransporte.Codigo)
                    return;

                if (nota.Transportadora != null)
                {
                    NFeDataSet.SetCampo(nota.Transportadora.Juridica ? $"CNPJ_X04=" + nota.Transportadora.Cnpj : $"CPF_X05=" + nota.Transportadora.Cpf);
                    NFeDataSet.SetCampo($"xNome_X06=" + nota.Transportadora.Nome);

                    if (!string.IsNullOrEmpty(nota.Transportadora.InscricaoEstadual))
                        NFeDataSet.SetCampo("IE_X07=" + nota.Transportadora.InscricaoEstadual.RemoveNonNumericChars());

                    if (!string.IsNullOrEmpty(nota.Transportadora.Logradouro) && !string.IsNullOrEmpty(nota.Transportadora.Numero))
                    {
                        NFeDataSet.SetCampo($"xEnder_X08=" + nota.Transportadora.Logradouro + " " + nota.Transportadora.Numero);
                    }

                    if (nota.Transportadora.IdMunicipio > 0)
                    {
                        NFeDataSet.SetCampo($"xMun_X09=" + nota.Transportadora.Municipio.Nome);
                        NFeDataSet.SetCampo($"UF_X10=" + nota.Transportadora.Municipio.Estado.Sigla);
                    }
                }

                if (!string.IsNullOrEmpty(nota.PlacaDoVeiculo))
                    NFeDataSet.SetCampo($"placa_X19=" + nota.PlacaDoVeiculo.Replace("-", string.Empty));

                if (!string.IsNullOrEmpty(nota.UnidadeDaFederacaoDoVeiculo?.Sigla))
                    NFeDataSet.SetCampo("UF_X20=" + nota.UnidadeDaFederacaoDoVeiculo?.Sigla);

                if (!string.IsNullOrEmpty(nota.PlacaDoReboque))
                    NFeDataSet.SetCampo($"placa_X23=" + nota.PlacaDoReboque.Replace("-", string.Empty));

                if (!string.IsNullOrEmpty(nota.UnidadeDaFederacaoDoReboque?.Sigla))
                    NFeDataSet.SetCampo("UF_X24=" + nota.UnidadeDaFederacaoDoReboque?.Sigla);
            }

            // Technical-contact group with fixed identification, contact, e-mail and phone values.
            // idCSRT is chosen by environment, keyed on that environment's id being present.
            void carregaManifestacao()
            {
                NFeDataSet.SetCampo("CNPJ_ZD02=00000000000000");
                NFeDataSet.SetCampo("xContato_ZD04=Suporte");
                NFeDataSet.SetCampo("email_ZD05=suporte@empresa.example");
                NFeDataSet.SetCampo("fone_ZD06=0000000000");

                if (nota.InscricaoEstadual.IsAmbienteNFeHomologacao && nota.InscricaoEstadual.Endereco.Municipio.Estado.IdCsrtNFeHomologacao != null)
                {
                    NFeDataSet.SetCampo($"idCSRT_ZD08=" + nota.InscricaoEstadual.Endereco.Municipio.Estado.IdCsrtNFeHomologacao.ToString());
                }
                else if (nota.InscricaoEstadual.IsAmbienteNFeProducao && nota.InscricaoEstadual.Endereco.Municipio.Estado.IdCsrtNFeProducao != null)
                {
                    NFeDataSet.SetCampo($"idCSRT_ZD08=" + nota.InscricaoEstadual.Endereco.Municipio.Estado.IdCsrtNFeProducao.ToString());
                }
            }

            // Both texts are flattened to one line and trimmed; square brackets are removed only
            // from the tax-authority text.
            void carregaInformacoesAdicionaisFiscoComplementos()
            {
                if (nota.InformacoesAdicionaisFisco != null)
                    NFeDataSet.SetCampo("infAdFisco_Z02=" + nota.InformacoesAdicionaisFisco.Replace("\n", " ").Replace("\r", " ").Replace("[", "").Replace("]", "").Trim());

                if (nota.InformacoesComplementares != null)
                    NFeDataSet.SetCampo("infCpl_Z03=" + nota.InformacoesComplementares.Replace("\n", " ").Replace("\r", " ").Trim());
            }

            // The export place is written only for foreign clients on output notes, using the
            // emitter's state and city, with the city cut to 60 characters.
            void carregaLocalDeExportacao()
            {
                if (nota.Cliente.IsEstrangeiro && nota.TipoDeNotaFiscal == Constants.VO.TipoDeNotaFiscalVO.Saida.Id)
                {
                    NFeDataSet.SetCampo("UFSaidaPais_ZA02=" + nota.InscricaoEstadual.Endereco.Municipio.Estado.Sigla);
                    NFeDataSet.SetCampo("xLocExporta_ZA03=" + nota.InscricaoEstadual.Endereco.Municipio.Nome.Truncate(60));
                }
            }

            // Writes either prescriptions or a transit guide. When IsDefensivos is true, each
            // prescription becomes a ZF part and the return skips the guide. A null
            // DadosAgropecuarios writes nothing, and the guide series is optional.
            void carregaDefensivos()
            {
                if (nota.DadosAgropecuarios?.IsDefensivos ?? false)
                {
                    foreach (var item in nota.DadosAgropecuarios.Defensivos)
                    {
                        NFeDataSet.IncluirParte($"ZF");
                        NFeDataSet.SetCampo($"nReceituario_ZF03=" + item.NumeroDoReceituario);
                        NFeDataSet.SetCampo($"CPFRespTec_ZF03a=" + item.CpfDoResponsavel.DesformataCnpjCpf());
                        NFeDataSet.SalvarParte("ZF");
                    }

                    return;
                }

                if (nota.DadosAgropecuarios?.IsGuiaDeTransito ?? false)
                {
                    NFeDataSet.SetCampo($"tpGuia_ZF05=" + Constants.VO.TipoDeGuiaDeTransitoVO.Tipo(nota.DadosAgropecuarios.GuiaDeTransito.Tipo).Codigo);
                    NFeDataSet.SetCampo($"UFGuia_ZF06=" + nota.DadosAgropecuarios.GuiaDeTransito.UFDeEmissao);
                    
                    if (!string.IsNullOrWhiteSpace(nota.DadosAgropecuarios.GuiaDeTransito.Serie))
                        NFeDataSet.SetCampo($"serieGuia_ZF07=" + nota.DadosAgropecuarios.GuiaDeTransito.Serie);
                    
                    NFeDataSet.SetCampo($"nGuia_ZF08=" + nota.DadosAgropecuarios.GuiaDeTransito.Numero);
                }
            }
        }

        /// <summary>
        /// Loads '&lt;access key&gt;-nfe.xml' from the recipient-XML folder set in
        /// InicializaComponente and returns its XML text. A missing file makes XmlDocument.Load
        /// throw.
        /// </summary>
        public string ConsultaXml(string chaveDeAcesso)
        {
            var path = NFe.DiretorioXmlDestinatario + "\\" + chaveDeAcesso  + "-nfe.xml";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(path);
            return xmlDoc.InnerXml;
        }

        /// <summary>
        /// Returns the batch text that NFeDataSet holds after the last CarregaNota.
        /// </summary>
        public string GeraXml()
        {
            return NFeDataSet.LoteNFe;
        }
        
        /// <summary>
        /// Sends the signed XML synchronously with batch id '1', then turns the component's reply
        /// string into TRetEnviNFe through the deserializer.
        /// </summary>
        public Infra.NFe.Types.RetEnviNFe.TRetEnviNFe TransmiteNFe(string arquivoXmlAssinado)
        {
            var enviNFeResultado = NFe.EnviarNFSincrono("1", arquivoXmlAssinado, false);

            return Infra.NFe.Services.RetEnviNFeDeserializer.Deserialize(enviNFeResultado);
        }

        /// <summary>
        /// Renders a preview PDF into a timestamp-named temp file, reads it into memory and deletes
        /// the file. A given logo is first written to a temporary PNG for the component and deleted
        /// after rendering.
        /// </summary>
        public byte[] GeraDanfePreview(string arquivoXml, byte[] logotipo)
        {
            var filename = getFileNameFromCurrentDateTime() + ".pdf";
            var filePath = Path.Combine(Path.GetTempPath(), filename);
            NFe.LogotipoEmitente = salvaLogotipo(logotipo);
            NFe.ExportarPreverDanfe(arquivoXml, null, filePath);
            var bytesDaNFe = File.ReadAllBytes(filePath);
            File.Delete(filePath);

            if (NFe.LogotipoEmitente != null)
            {
                File.Delete(NFe.LogotipoEmitente);
            }

            return bytesDaNFe;
        }

        /// <summary>
        /// Same flow as GeraDanfePreview, but the PDF is produced through ExportarDanfe with one
        /// copy.
        /// </summary>
        public byte[] GeraDanfe(string arquivoXml, byte[] logotipo)
        {
            var filename = getFileNameFromCurrentDateTime() + ".pdf";
            var filePath = Path.Combine(Path.GetTempPath(), filename);
            NFe.LogotipoEmitente = salvaLogotipo(logotipo);
            NFe.ExportarDanfe("123", arquivoXml, null, 1, filePath);
            var bytesDaNFe = File.ReadAllBytes(filePath);
            File.Delete(filePath);

            if (NFe.LogotipoEmitente != null)
            {
                File.Delete(NFe.LogotipoEmitente);
            }

            return bytesDaNFe;
        }
        

        /// <summary>
        /// Builds a 17-digit timestamp from the year down to milliseconds, used to name the
        /// temporary PDFs.
        /// </summary>
        private string getFileNameFromCurrentDateTime()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmssfff");
        }

        /// <summary>
        /// Decodes the logo bytes with System.Drawing and saves them as a PNG with a random name in
        /// the temp folder, returning its path. Null bytes return null. Bytes that are not a
        /// readable image make Image.FromStream throw ArgumentException.
        /// </summary>
        private string salvaLogotipo(byte[] logotipo)
        {
            if (logotipo == null)
            {
                return null;
            }

            using (var stream = new MemoryStream(logotipo))
            using (var image = System.Drawing.Image.FromStream(stream))
            {
                var newPath = Path.GetTempPath();
                var fileName = Path.GetRandomFileName().RemoveRight(4) + ".png";
                var fileNamePath = newPath.Right(2) == "\\" ? newPath + fileName : newPath + @"\" + fileName;
                image.Save(fileNamePath, System.Drawing.Imaging.ImageFormat.Png);

                return fileNamePath;
            }
        }
    }
}
