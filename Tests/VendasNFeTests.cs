/*
 * Exercises NF-e generation and transmission for a sales invoice that is saved first through the
 * shared VendasCadastroDeTeste fixture. The API routes are expected to stop at the component
 * licence refusal. Below that, the tests build an NFeService over a repository opened by
 * `vendas.Banco.Le`, load the stored note and parse the generated XML in the NF-e namespace. They
 * check the access key and its mod-11 check digit, the tax groups and totals, synchronous
 * transmission with the authorized XML stored and read back, and the order in which
 * pre-transmission checks reject a note.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DataAccess.Context;
using Domain.Vendas;
using Infra.NFe.Types.RetEnviNFe;
using VeldeVik.localServices;
using Xunit;
using static Tests.VendasCadastroDeTeste;

namespace Tests
{
    /// <summary>
    /// NF-e de uma nota gravada: as rotas do programa param na licença do componente; por trás dela, o XML montado
    /// pelo NFeService e a transmissão síncrona com o XML autorizado guardado.
    /// </summary>
    public class VendasNFeTests : IDisposable
    {
        /// <summary>
        /// Every element lookup in these tests is qualified with this namespace; without it,
        /// `Descendants` and `Element` find nothing in the generated XML.
        /// </summary>
        private static readonly XNamespace Nfe = "http://www.portalfiscal.inf.br/nfe";
        /// <summary>
        /// Each test gets a new instance through xUnit, so every test works on its own fixture and
        /// database state.
        /// </summary>
        private readonly VendasCadastroDeTeste vendas = new VendasCadastroDeTeste();
        /// <summary>
        /// A new GUID per instance makes the NF-e file folder unique to each test.
        /// </summary>
        private readonly string pasta = Path.Combine(Path.GetTempPath(), "veldevik-nfe-" + Guid.NewGuid().ToString("N"));

        public VendasNFeTests()
        {
            // `Parameters` is reached through the type, so this setting is shared; it is
            // reassigned in every constructor so the current test writes its NF-e files under its
            // own folder.
            AppDataContext.Parameters.CaminhoArquivosNFe = pasta;
        }

        public void Dispose()
        {
            vendas.Dispose();
        }

        [Fact]
        public void RotasDaNFeRespondemComARecusaDaLicencaDoComponente()
        {
            // `SalvaNota` returns the id of the stored note, which every later call uses to find
            // it.
            var id = vendas.SalvaNota(NotaDeVenda());
            // Goes through the test server's route rather than calling the service directly, so
            // the routing path is exercised as well.
            var resposta = ServidorDeTeste.Posta("VendasAPIService", "NotasFiscaisDeSaida/GeraXmlEnvio/" + vendas.Sessao, id);
            Falha(resposta, "Componente NF-e: software house 00000000000000 sem licença de uso válida!");
            // The DANFE preview is expected to hit the same refusal as XML generation, so the
            // message is taken from the first response instead of being repeated.
            Falha(vendas.Servico.GeraDanfePreview(vendas.Sessao, Corpo(id)), resposta.Mensagem);
            // The final DANFE fails earlier, on the note's state: a note that was only saved has
            // never been transmitted.
            Falha(vendas.Servico.GeraDanfe(vendas.Sessao, Corpo(id)), "Operação não permitida para nota não transmitida!");
        }

        [Fact]
        public void TransmissaoRecusaNotaCanceladaEEmissaoDeMaisDeSeteDias()
        {
            var id = vendas.SalvaNota(NotaDeVenda());
            // The XML body is a bare placeholder because the date rule rejects the note before any
            // XML is used.
            Falha(vendas.Servico.TransmiteNFe(vendas.Sessao, Corpo(new DataTransfer.DTO.EnvelopeArquivoXmlDTO { Id = id, ArquivoXml = "<NFe/>" })), "Operação não permitida para notas com data de emissão anterior a 7 dias!");
            // Status 135 is registered as a cancellation event on the same note.
            Assert.True(vendas.Servico.RegistraCancelamentoDeNFe(vendas.Sessao, Corpo(new DataTransfer.DTO.NotaFiscalDeSaidaDTO.EventoDTO { IdNota = id, CodigoSituacao = "135" })).IsSucesso);
            // The same note still has its old emission date, yet the message is now about
            // cancellation, so the cancelled-note check must run before the seven-day check.
            Falha(vendas.Servico.TransmiteNFe(vendas.Sessao, Corpo(new DataTransfer.DTO.EnvelopeArquivoXmlDTO { Id = id })), "Operação não permitida para nota cancelada!");
        }

        /// <summary>
        /// Loads the note through the repository of a new read and has the service build the XML
        /// from it. `CarregaNota` must be called before `GeraXml`, because generation works on the
        /// note the service holds.
        /// </summary>
        private string GeraXml(NFeService servico, int idNota)
        {
            return vendas.Banco.Le(r =>
            {
                var nota = r.NotasFiscaisDeSaida.Consulta(idNota);
                servico.CarregaNota(nota);
                return servico.GeraXml();
            });
        }

        [Fact]
        public void XmlDaNotaGravadaTemEmitenteDestinatarioItensEChaveDeAcesso()
        {
            var id = vendas.SalvaNota(NotaDeVenda(30000, 20000));
            // `GeraXml` opens its own `Le` inside this one: the service is bound to the outer
            // repository and the note is read through the inner one.
            var xml = XDocument.Parse(vendas.Banco.Le(r => GeraXml(new NFeService(r), id)));

            // `Single` also asserts that the document holds exactly one infNFe.
            var infNFe = xml.Descendants(Nfe + "infNFe").Single();
            // The Id attribute carries a three-character prefix before the 44 key digits, so it is
            // cut off to get the bare key.
            var chave = ((string)infNFe.Attribute("Id")).Substring(3);
            // cUF 41, AAMM 2603, CNPJ, modelo 55, série 001, número 000000001, tpEmis 1, cNF, DV
            Assert.Matches("^41260311222333000181550010000000011[0-9]{9}$", chave);
            // Weights 2 to 9 are applied cyclically from the rightmost of the first 43 digits: the
            // last digit gets 2, the eighth from the end gets 9, the ninth starts again at 2.
            var soma = chave.Take(43).Reverse().Select((c, i) => (c - '0') * (i % 8 + 2)).Sum();
            // A remainder of 0 or 1 gives check digit 0; otherwise the digit is 11 minus the
            // remainder, for example remainder 7 gives 4.
            Assert.Equal(soma % 11 < 2 ? 0 : 11 - soma % 11, chave[43] - '0');
            Assert.Equal("11222333000181", (string)infNFe.Element(Nfe + "emit").Element(Nfe + "CNPJ"));
            Assert.Equal("LONDRINA", (string)infNFe.Element(Nfe + "emit").Element(Nfe + "enderEmit").Element(Nfe + "xMun"));
            // idDest 1 is expected because issuer and recipient are in the same state in this
            // setup.
            Assert.Equal("1", (string)infNFe.Element(Nfe + "ide").Element(Nfe + "idDest"));
            // The recipient name is replaced by this fixed text, which matches a note generated in
            // the homologation environment.
            Assert.Equal("NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL", (string)infNFe.Element(Nfe + "dest").Element(Nfe + "xNome"));
            var itens = infNFe.Elements(Nfe + "det").ToList();
            // Item numbers follow the order of the note's items, starting at 1.
            Assert.Equal(new[] { "1", "2" }, itens.Select(d => (string)d.Attribute("nItem")));
            // 30000 kg of soy at 2.10 gives 63000.00, and 20000 kg of corn at 1.05 gives 21000.00,
            // both written with two decimals.
            Assert.Equal(new[] { "63000.00", "21000.00" }, itens.Select(d => (string)d.Element(Nfe + "prod").Element(Nfe + "vProd")));
            // CST 41 is emitted inside the ICMS40 group, so the group element name differs from
            // the CST.
            Assert.Equal("41", (string)itens[0].Descendants(Nfe + "ICMS40").Single().Element(Nfe + "CST"));
            // vNF is the sum of the two items, 63000 + 21000 = 84000.00.
            Assert.Equal("84000.00", (string)infNFe.Descendants(Nfe + "ICMSTot").Single().Element(Nfe + "vNF"));
        }

        [Fact]
        public void XmlTemReducaoDaBaseSobreOTotalEAliquotaDoPisPorUnidadeComQuatroCasas()
        {
            var nota = NotaDeVenda(30000, 20000);
            // The tuple deconstruction takes references to the two item DTOs, so the assignments
            // below change the note before it is saved.
            var (soja, milho) = (nota.Itens[0], nota.Itens[1]);
            (soja.CstIcms, soja.ValorBcIcms, soja.CstPis, soja.ValorPis) = ("60", 50400, "03", 495);
            (milho.CstIcms, milho.ModalidadeBcIcms, milho.ModalidadeBcIcmsSt, milho.ValorBcIcms) = ("70", 3, 5, 14000);
            // The tax fields are set before saving because the XML is generated from the stored
            // note, not from the DTO.
            var id = vendas.SalvaNota(nota);
            // The items are parsed in the order written to the XML, so index 0 is soy and index 1
            // is corn.
            var itens = XDocument.Parse(vendas.Banco.Le(r => GeraXml(new NFeService(r), id))).Descendants(Nfe + "det").ToList();

            // 63000 com base 50400 e 21000 com base 14000: reduções de 20% e 33,33% do total
            Assert.Equal("20.00", (string)itens[0].Descendants(Nfe + "pRedBCEfet").Single());
            // For CST 70 the reduction is written as pRedBC; for CST 60 as pRedBCEfet. The
            // effective percentage is 1 - 14000 / 21000 = 33.33.
            Assert.Equal("33.33", (string)itens[1].Descendants(Nfe + "pRedBC").Single());
            // Soy uses CST 03, so PIS is per quantity: 495 / 30000 kg = 0.0165, written with four
            // decimals.
            Assert.Equal("0.0165", (string)itens[0].Descendants(Nfe + "PISQtde").Single().Element(Nfe + "vAliqProd"));
        }

        [Fact]
        public void XmlDeItemMonofasicoSemDadosDeCombustivelSaiComAliquotaAdRemZero()
        {
            var nota = NotaDeVenda();
            // CST 02 is set without any fuel quantity or rate data on the item.
            nota.Itens[0].CstIcms = "02";
            var id = vendas.SalvaNota(nota);
            var xml = XDocument.Parse(vendas.Banco.Le(r => GeraXml(new NFeService(r), id)));
            // With no rate data, adRemICMS is still written, as 0.0000 with four decimals.
            Assert.Equal("0.0000", (string)xml.Descendants(Nfe + "ICMS02").Single().Element(Nfe + "adRemICMS"));
        }

        [Fact]
        public void TransmissaoAutorizaEGuardaOXmlQueAConsultaLe()
        {
            var id = vendas.SalvaNota(NotaDeVenda());
            // The service is created inside a read but used after it returns, for both generation
            // and transmission.
            var servico = vendas.Banco.Le(r => new NFeService(r));
            var xml = GeraXml(servico, id);
            // Sets where the component places the recipient's XML so that transmission writes it
            // under the test's temporary folder.
            servico.NFe.DiretorioXmlDestinatario = Path.Combine(pasta, "XmlDestinatario");

            // Transmission is synchronous: the returned object already carries the protocol for
            // the note.
            var retorno = servico.TransmiteNFe(xml);

            // The batch-level status is expected to be 104, and the note's own status in the
            // protocol to be 100.
            Assert.Equal("104", retorno.cStat);
            // In a synchronous return, `Item` holds the note's protocol, so it is cast to TProtNFe
            // to reach `infProt`.
            var protocolo = ((TProtNFe)retorno.Item).infProt;
            Assert.Equal("100", protocolo.cStat);
            var chave = ((string)XDocument.Parse(xml).Descendants(Nfe + "infNFe").Single().Attribute("Id")).Substring(3);
            // The protocol must name the same access key that was generated into the sent XML.
            Assert.Equal(chave, protocolo.chNFe);
            // `ConsultaXml` reads back the stored authorized XML by key; it must contain the
            // protocol number and both items.
            var autorizado = XDocument.Parse(servico.ConsultaXml(protocolo.chNFe));
            Assert.Equal(protocolo.nProt, (string)autorizado.Descendants(Nfe + "nProt").Single());
            Assert.Equal(2, autorizado.Descendants(Nfe + "det").Count());
            // nota de outro ambiente: o lote é processado e a nota rejeitada
            servico.NFe.Ambiente = NFeX.Ambiente.akProducao;
            // The XML is still marked for the original environment, so after the switch the batch
            // is processed but the note is rejected with 252.
            Assert.Equal("252", ((TProtNFe)servico.TransmiteNFe(xml).Item).infProt.cStat);
        }

        [Fact]
        public void TransmissaoConfereParametroDeIbsCbsEmitenteEDestinatarioAntesDoComponente()
        {
            var nota = NotaDeVenda();
            // Exactly seven days back still passes the date rule, so the later checks are reached.
            nota.DataDeEmissao = DateTime.Today.AddDays(-7);
            var id = vendas.SalvaNota(nota);
            // The placeholder XML is enough because every check in this test runs before the XML
            // is used.
            string transmite() => vendas.Servico.TransmiteNFe(vendas.Sessao, Corpo(new DataTransfer.DTO.EnvelopeArquivoXmlDTO { Id = id, ArquivoXml = "<NFe/>" })).Mensagem;
            // Applies a change inside a read and commits it; the 0 is only a return value that
            // `Le` requires.
            void altera(Action<Repositorio> alteracao) => vendas.Banco.Le(r => { alteracao(r); r.SubmitChanges(); return 0; });

            // Enabling the IBS/CBS parameter makes transmission require those fields, and the note
            // has none.
            vendas.Inclui(new Domain.Administracao.ParametroDeSistemaBO { Id = 1, Nome = "IBS_CBS_HABILITADO_NFE", Valor = "S" });
            Assert.Equal("IBS/CBS não informado!", transmite());
            // Clears the parameter table through the unit of work's database instead of the
            // repository passed in, which switches IBS/CBS off again.
            altera(r => WorkingUnit.GetDb().Banco.Tabela<Domain.Administracao.ParametroDeSistemaBO>().Clear());
            // Each check is triggered on its own: one setting is broken, the message is asserted,
            // and the setting is restored before the next one is broken.
            altera(r => r.InscricoesEstaduais.Consulta(1).IsEmissaoDeNFeHabilitada = false);
            Assert.Equal("Inscrição estadual não habilitada para emissão de NFe!", transmite());
            altera(r => r.InscricoesEstaduais.Consulta(1).IsEmissaoDeNFeHabilitada = true);
            // Regime code 0 is reported as not defined; 3 is restored afterwards.
            altera(r => r.Empresas.ConsultaEmpresa(1).CodigoRegimeTributario = 0);
            Assert.Equal("Regime tributário do emitente não definido!", transmite());
            altera(r => r.Empresas.ConsultaEmpresa(1).CodigoRegimeTributario = 3);
            altera(r => r.ClientesFornecedores.Consulta(Cliente).Bairro = null);
            Assert.Equal("Bairro do destinatário não informado!", transmite());
            altera(r => r.ClientesFornecedores.Consulta(Cliente).Bairro = "CENTRO");
            // With all data valid, the first failure left is the component licence.
            Assert.Equal("Componente NF-e: software house 00000000000000 sem licença de uso válida!", transmite());
            // None of these refusals records an NF-e situation on the note.
            Assert.Null(vendas.Linhas<NotaFiscalDeSaidaBO>().Single().SituacaoNFe);
        }
    }
}
