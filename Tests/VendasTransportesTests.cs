/*
 * Covers CT-e and MDF-e handling through VendasAPIService on the shared VendasCadastroDeTeste
 * fixture. The `CTe` and `MDFe` helpers build documents for state registration 1, and `SalvaCTe`
 * unwraps the identifier, whose `Dados` holds the number assigned. Saving a CT-e numbers it
 * automatically, finds or creates the sender and recipient, raises one receivable per installment
 * for the payer and posts the freight entry. Later calls record SEFAZ returns and leave an audit
 * trail. Deletion is tied to the state: authorized or closed documents cannot be deleted, and in
 * production with automatic numbering only the last number can be.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domain.Administracao;
using Domain.ContabilidadeGerencial;
using Domain.Financeiro;
using Domain.Vendas;
using DataTransfer.DTO;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.VendasCadastroDeTeste;

namespace Tests
{
    /// <summary>
    /// CT-e e MDF-e pelo VendasAPIService: numeração automática, remetente e destinatário achados ou criados,
    /// contas a receber e lançamento do frete, retornos da SEFAZ registrados e as regras de exclusão em produção.
    /// </summary>
    public class VendasTransportesTests : IDisposable
    {
        private readonly VendasCadastroDeTeste vendas = new VendasCadastroDeTeste();

        public void Dispose()
        {
            vendas.Dispose();
        }

        /// <summary>
        /// Shortcut so every service call can pass the fixture's session.
        /// </summary>
        private string Sessao => vendas.Sessao;

        /// <summary>
        /// Builds a CT-e whose payer is the sender. Each value in `parcelas` becomes one
        /// installment, due 15, 30, ... days after the note date.
        /// </summary>
        private static CTeDTO CTe(decimal valor, params decimal[] parcelas)
        {
            // The recipient's CNPJ is masked on purpose, while the sender's is bare; the
            // participant lookup must treat both forms alike.
            return new CTeDTO
            {
                IdInscricaoEstadual = 1,
                Identificacao = new CTeDTO.IdentificacaoDTO { Serie = "1", DataDeEmissao = DiaDaNota, Ambiente = "Produção" },
                Remetente = new CTeDTO.ParticipanteDTO { Nome = "COOPERATIVA VALE VERDE", Cnpj = "22333444000155", InscricaoEstadual = "908765431" },
                Destinatario = new CTeDTO.ParticipanteDTO { Nome = "ARMAZÉNS SANTOS", Cnpj = "44.555.666/0001-77", InscricaoEstadual = "633012345114", Municipio = JObject.FromObject(new { Id = 3548500, Nome = "SANTOS", CodigoIBGE = "3548500" }) },
                Tomador = "Remetente", IdNaturezaDeOperacao = Frete, ValorDaPrestacao = valor,
                Cobranca = new CTeDTO.CobrancaDTO { Duplicatas = parcelas.Select((p, i) => new CTeDTO.DuplicataDTO { NumeroDaParcela = (i + 1).ToString(), DataDeVencimento = DiaDaNota.AddDays(15 * (i + 1)), Valor = p }).ToList() }
            };
        }

        /// <summary>
        /// Fails inside `Dados` if the save is refused, so callers only handle successful saves.
        /// </summary>
        private IdentificadorDTO SalvaCTe(CTeDTO cte)
        {
            return Dados<IdentificadorDTO>(vendas.Servico.SalvaCTe(Sessao, Corpo(cte)));
        }

        [Fact]
        public void SalvaCTeNumeraAchaOuCriaOsParticipantesEContabilizaOFrete()
        {
            // Two installments of 2250 that add up to the 4500 freight value.
            var primeiro = SalvaCTe(CTe(4500, 2250, 2250));
            var segundo = SalvaCTe(CTe(1000, 1000));

            // Numbers are assigned in sequence and returned as text in `Dados`.
            Assert.Equal(("1", "2"), (primeiro.Dados, segundo.Dados));
            // o remetente é o cliente 1 (mesmo CNPJ e IE, sem máscara); o destinatário foi criado uma vez só
            var participantes = vendas.Linhas<ClienteFornecedorBO>();
            // The fixture's two customers plus one recipient created for the first CT-e and reused
            // by the second.
            Assert.Equal(3, participantes.Count);
            var cte = vendas.Linhas<CTeBO>().First();
            Assert.Equal((Cliente, 3), (cte.IdRemetente, cte.IdDestinatario));
            Assert.Equal(new[] { 2250m, 2250m, 1000m }, vendas.Linhas<ContaAReceberBO>().Select(c => c.ValorPrincipal));
            // Because the payer is the sender, every receivable is charged to the sender's
            // customer record.
            Assert.All(vendas.Linhas<ContaAReceberBO>(), c => Assert.Equal(Cliente, c.IdCliente));
            // The freight is posted as a receivable against freight revenue, for the total value.
            Assert.Equal(new List<(int, decimal, decimal)> { (Clientes, 4500, 0), (ReceitaDeFretes, 0, 4500) }, vendas.Partidas(CTeBO.Origem, primeiro.Id));
            // The last number is looked up per state registration.
            Assert.Equal("2", Dados<string>(vendas.Servico.ConsultaNumeroDoUltimoCTe(Sessao, "1")));
        }

        [Fact]
        public void AlteracaoDoCTeRefazContasAReceberELancamentoEExclusaoLevaOsDois()
        {
            var id = SalvaCTe(CTe(4500, 2250, 2250)).Id;
            var alterado = CTe(5000, 5000);
            alterado.Id = id;
            // Keeps the assigned number, so the change does not take a new one.
            alterado.Identificacao.NumeroDoCTe = "1";
            SalvaCTe(alterado);

            // The two 2250 installments are replaced by the single 5000 one.
            Assert.Equal(5000m, vendas.Linhas<ContaAReceberBO>().Single().ValorPrincipal);
            // The entry is remade, not added, so only one remains.
            Assert.Single(vendas.Linhas<LancamentoContabilBO>());
            Assert.Equal((Clientes, 5000m, 0m), vendas.Partidas(CTeBO.Origem, id)[0]);

            Assert.True(vendas.Servico.ExcluiCTe(Sessao, Corpo(id)).IsSucesso);
            Assert.Empty(vendas.Linhas<ContaAReceberBO>());
            // With the CT-e deleted, no entries are left under its origin, and the lookup returns
            // null.
            Assert.Null(vendas.Partidas(CTeBO.Origem, id));
        }

        [Fact]
        public void RetornosDaSefazDoCTeERegrasDeExclusaoEmProducao()
        {
            var primeiro = SalvaCTe(CTe(100, 100)).Id;
            var segundo = SalvaCTe(CTe(100, 100)).Id;
            // Each return from SEFAZ is recorded through its own call, in the order a document
            // would go through them.
            Assert.True(vendas.Servico.RegistraTransmissaoDeCTe(Sessao, Corpo(new AvisoDeTransmissaoDeCTeDTO { IdCTe = segundo, ChaveDeAcesso = "CHAVE" })).IsSucesso);
            Assert.True(vendas.Servico.RegistraRejeicaoDeCTe(Sessao, Corpo(new AvisoDeRejeicaoDeCTeDTO { IdCTe = segundo, ChaveDeAcesso = "CHAVE", Motivo = "539 Duplicidade" })).IsSucesso);
            Assert.True(vendas.Servico.RegistraRejeicaoDeEventoDeCTe(Sessao, Corpo(new AvisoDeRejeicaoDeEventoDeCTeDTO { IdCTe = segundo, Evento = "CARTA DE CORREÇÃO", Motivo = "Rejeição" })).IsSucesso);
            Assert.True(vendas.Servico.RegistraAutorizacaoDeUsoDeCTe(Sessao, Corpo(new AvisoDeAutorizacaoDeUsoDeCTeDTO { IdCTe = segundo, NumeroProtocoloAutorizacao = "141", ChaveDeAcesso = "CHAVE", ArquivoXml = "<cteProc/>" })).IsSucesso);
            Assert.True(vendas.Servico.RegistraEnvioDeCTePorEmail(Sessao, Corpo(new AvisoDeEnvioDeCTePorEmailDTO { IdCTe = segundo, Email = "fretes@exemplo" })).IsSucesso);

            // An authorized CT-e cannot be deleted.
            Falha(vendas.Servico.ExcluiCTe(Sessao, Corpo(segundo)), "Operação não permitida para CTe autorizado!");
            // In production with automatic numbering, the first CT-e is not the last number, so
            // deleting it would leave a gap.
            Falha(vendas.Servico.ExcluiCTe(Sessao, Corpo(primeiro)), "Exclusão não permitida para impedir quebra de sequência da numeração!");
            Assert.True(vendas.Servico.RegistraEncerramentoDeCTe(Sessao, Corpo(segundo)).IsSucesso);
            // After closing, the refusal names the closed state instead of the authorized one.
            Falha(vendas.Servico.ExcluiCTe(Sessao, Corpo(segundo)), "Operação não permitida para CTe encerrado!");
            Assert.True(vendas.Servico.RegistraCancelamentoDeCTe(Sessao, Corpo(segundo)).IsSucesso);

            var cte = vendas.Linhas<CTeBO>().Single(c => c.Id == segundo);
            // Cancelling keeps the protocol number and the XML recorded at authorization.
            Assert.Equal(("Cancelado", "141", "<cteProc/>"), (cte.Situacao, cte.NumeroProtocolo, cte.ArquivoXml));
            var auditoria = vendas.Linhas<TransacaoRealizadaBO>().Where(t => t.Modulo == "CTes" && t.Ids == segundo.ToString()).Select(t => t.Operacao).ToList();
            // Every recorded return added one audit entry under the CT-e module, in the order of
            // the calls.
            Assert.Equal(new[] { "INCLUSÃO", "TRANSMISSÃO", "REJEIÇÃO", "CARTA DE CORREÇÃO", "AUTORIZAÇÃO DE USO", "ENVIO POR E-MAIL", "ENCERRAMENTO", "CANCELAMENTO" }, auditoria);
        }

        [Fact]
        public void FretesALiquidarELiquidadosEListasDeCTes()
        {
            var aLiquidar = SalvaCTe(CTe(300, 100, 200)).Id;
            var liquidado = SalvaCTe(CTe(50, 50)).Id;
            // Marks the only receivable of the second CT-e as settled directly in the database, so
            // freight lists can tell the two apart.
            vendas.Banco.Le(r =>
            {
                // The CT-e stored by the fixture links each installment to its receivable, and
                // that link is used to reach it.
                var conta = r.ContasAReceber.Consulta(vendas.Linhas<CTeBO>().Single(c => c.Id == liquidado).Cobranca.Duplicatas[0].IdContaAReceber);
                conta.IsLiquidada = true;
                // The change must be committed or the service would not see it.
                r.SubmitChanges();
                return 0;
            });

            string ids(ApiResponseDTO r) => string.Join(",", Dados<List<JObject>>(r).Select(f => (int)f["Id"]));
            // The flags ask for freights still to be settled and exclude settled ones; the next
            // call asks the reverse.
            Assert.Equal(aLiquidar.ToString(), ids(vendas.Servico.ListaFretesDeVendas(Sessao, "true", "false")));
            Assert.Equal(liquidado.ToString(), ids(vendas.Servico.ListaFretesDeVendas(Sessao, "false", "true")));
            // Lists only the ids asked for, here both.
            Assert.Equal($"{aLiquidar},{liquidado}", ids(vendas.Servico.ListaFretesDeVendasIdentificados(Sessao, Corpo(new[] { aLiquidar, liquidado }))));
            Assert.Equal(liquidado.ToString(), ids(vendas.Servico.ListaCTesIdentificados(Sessao, Corpo(new[] { liquidado }))));
            Assert.Equal(2, Dados<List<JObject>>(vendas.Servico.ListaCTes(Sessao, Corpo(new FiltroDeCTesDTO { IdInscricaoEstadual = 1 }))).Count);
            Assert.Equal("ARMAZÉNS SANTOS", Dados<CTeDTO>(vendas.Servico.ConsultaCTe(Sessao, aLiquidar.ToString())).Destinatario.Nome);
        }

        /// <summary>
        /// Every MDF-e built here has driver 5 and the CT-e ids passed in.
        /// </summary>
        private MDFeDTO MDFe(string ambiente, params int[] idsCTes)
        {
            return new MDFeDTO { IdInscricaoEstadual = 1, Serie = "1", DataDeEmissao = DiaDaNota, Ambiente = ambiente, IdsCTes = idsCTes.ToList(), IdsCondutores = new List<int> { 5 } };
        }

        [Fact]
        public void MDFeNumeradoRegistraRetornosECancelamentoLiberaOsCTes()
        {
            var cte = SalvaCTe(CTe(100, 100)).Id;
            var outro = SalvaCTe(CTe(100, 100)).Id;
            // The MDF-e is numbered independently, starting at 1.
            var mdfe = Dados<IdentificadorDTO>(vendas.Servico.SalvaMDFe(Sessao, Corpo(MDFe("Produção", cte))));
            Assert.Equal("1", mdfe.Dados);
            string semMDFe() => string.Join(",", Dados<List<JObject>>(vendas.Servico.ListaCTesSemMDFe(Sessao, Corpo(new FiltroDeCTesDTO()))).Select(c => (int)c["Id"]));
            // A CT-e linked to an MDF-e is left out of the list without MDF-e.
            Assert.Equal(outro.ToString(), semMDFe());

            Assert.True(vendas.Servico.RegistraTransmissaoDeMDFe(Sessao, Corpo(new AvisoDeTransmissaoDeMDFeDTO { IdMDFe = mdfe.Id, NumeroReciboSefaz = "4110" })).IsSucesso);
            Assert.True(vendas.Servico.RegistraRejeicaoDeMDFe(Sessao, Corpo(new AvisoDeRejeicaoDeMDFeDTO { IdMDFe = mdfe.Id, Motivo = "611" })).IsSucesso);
            Assert.True(vendas.Servico.RegistraRejeicaoDeEventoDeMDFe(Sessao, Corpo(new AvisoDeRejeicaoDeEventoDeMDFeDTO { IdMDFe = mdfe.Id, Evento = "INCLUSÃO DE CONDUTOR", Motivo = "999" })).IsSucesso);
            Assert.True(vendas.Servico.RegistraAutorizacaoDeUsoDeMDFe(Sessao, Corpo(new AvisoDeAutorizacaoDeUsoDeMDFeDTO { IdMDFe = mdfe.Id, DataDeEmissao = DiaDaNota, ChaveDeAcesso = "CHAVE", NumeroProtocoloAutorizacao = "941", ArquivoXml = "<mdfeProc/>" })).IsSucesso);
            // Adding a driver after authorization stores driver 7 alongside 5.
            Assert.True(vendas.Servico.RegistraAdicaoDeCondutorDeMDFe(Sessao, Corpo(new AdicaoDeCondutorEmMDFeDTO { IdMDFe = mdfe.Id, IdCondutor = 7, XmlDaAutorizacao = "<retEvento/>" })).IsSucesso);
            // An authorized MDF-e cannot be deleted.
            Falha(vendas.Servico.ExcluiMDFe(Sessao, Corpo(mdfe.Id)), "Operação não permitida para MDFe autorizado!");
            Assert.True(vendas.Servico.RegistraEncerramentoDeMDFe(Sessao, Corpo(mdfe.Id)).IsSucesso);
            // Cancelling after closing is accepted.
            Assert.True(vendas.Servico.RegistraCancelamentoDeMDFe(Sessao, Corpo(mdfe.Id)).IsSucesso);

            var consultado = Dados<MDFeDTO>(vendas.Servico.ConsultaMDFe(Sessao, mdfe.Id.ToString()));
            Assert.Equal(("Cancelado", "CHAVE"), (consultado.Situacao, consultado.ChaveDeAcesso));
            // Drivers are kept after cancellation, in the order added.
            Assert.Equal(new[] { 5, 7 }, consultado.IdsCondutores);
            // Cancellation removes the CT-e links, which frees the CT-e for another MDF-e.
            Assert.Empty(consultado.IdsCTes);
            Assert.Equal($"{cte},{outro}", semMDFe());
            Assert.Single(Dados<List<JObject>>(vendas.Servico.ListaMDFes(Sessao, Corpo(new FiltroDeMDFesDTO { Situacao = "Cancelado" }))));
        }

        [Fact]
        public void ExclusaoDeMDFeSoDoUltimoNumeroEmProducaoComNumeracaoAutomatica()
        {
            var primeiro = Dados<IdentificadorDTO>(vendas.Servico.SalvaMDFe(Sessao, Corpo(MDFe("Produção")))).Id;
            var segundo = Dados<IdentificadorDTO>(vendas.Servico.SalvaMDFe(Sessao, Corpo(MDFe("Produção")))).Id;
            // Created last, so in production numbering the second MDF-e is still the last of its
            // sequence.
            var homologacao = Dados<IdentificadorDTO>(vendas.Servico.SalvaMDFe(Sessao, Corpo(MDFe("Homologação")))).Id;

            // Deleting the first would leave a gap while the second exists.
            Falha(vendas.Servico.ExcluiMDFe(Sessao, Corpo(primeiro)), "Exclusão não permitida para impedir quebra de sequência da numeração!");
            // Homologation documents are deleted without looking at the sequence.
            Assert.True(vendas.Servico.ExcluiMDFe(Sessao, Corpo(homologacao)).IsSucesso);
            Assert.True(vendas.Servico.ExcluiMDFe(Sessao, Corpo(segundo)).IsSucesso);
            // Deleting from the end lets the first one go once it has become the last.
            Assert.True(vendas.Servico.ExcluiMDFe(Sessao, Corpo(primeiro)).IsSucesso);
            Assert.Empty(vendas.Linhas<MDFeBO>());
        }

        [Fact]
        public void ExclusaoEmProducaoSemNumeracaoAutomaticaDoDocumentoNaoOlhaASequencia()
        {
            vendas.Banco.Le(r =>
            {
                var inscricao = r.InscricoesEstaduais.Consulta(1);
                // Turning numbering off for both document types lets the caller give the numbers
                // below.
                inscricao.IsNumeracaoAutomaticaMDFe = false;
                inscricao.IsNumeracaoAutomaticaCTe = false;
                r.SubmitChanges();
                return 0;
            });
            var mdfe = MDFe("Produção");
            // With automatic numbering off, the number comes from the document itself.
            mdfe.NumeroDoManifesto = "10";
            var primeiro = Dados<IdentificadorDTO>(vendas.Servico.SalvaMDFe(Sessao, Corpo(mdfe))).Id;
            mdfe.NumeroDoManifesto = "11";
            // The same DTO is saved again with a new number; with no id set, it is stored as a
            // second MDF-e.
            vendas.Servico.SalvaMDFe(Sessao, Corpo(mdfe));
            var cte = CTe(100, 100);
            cte.Identificacao.NumeroDoCTe = "20";
            var primeiroCTe = SalvaCTe(cte).Id;
            cte.Identificacao.NumeroDoCTe = "21";
            SalvaCTe(cte);

            // Number 10 is not the last, yet deletion is accepted because the sequence rule only
            // applies to automatic numbering.
            Assert.True(vendas.Servico.ExcluiMDFe(Sessao, Corpo(primeiro)).IsSucesso);
            Assert.True(vendas.Servico.ExcluiCTe(Sessao, Corpo(primeiroCTe)).IsSucesso);
        }

        [Fact]
        public void SituacoesEClassesTributarias()
        {
            // The entries are inserted in reverse of the order asserted, Id 2 "410" first.
            vendas.Inclui(new SituacaoTributariaBO { Id = 2, Cst = "410" }, new SituacaoTributariaBO { Id = 1, Cst = "000", IsIBSCBS = true });
            vendas.Inclui(new ClasseTributariaBO { Id = 1, Codigo = "000001" });
            // Both entries are listed, "000" first.
            Assert.Equal(new[] { "000", "410" }, Dados<List<SituacaoTributariaBO>>(vendas.Servico.ListaSituacoesTributarias(Sessao)).Select(s => s.Cst));
            Assert.Equal("000001", Dados<List<ClasseTributariaBO>>(vendas.Servico.ListaClassesTributarias(Sessao)).Single().Codigo);
        }

        [Fact]
        public void CTeSemNaturezaDeOperacaoNaoGravaNadaNemOsParticipantes()
        {
            var cte = CTe(100, 100);
            // Without a nature the save must fail before anything is written.
            cte.IdNaturezaDeOperacao = null;
            Falha(vendas.Servico.SalvaCTe(Sessao, Corpo(cte)), "Natureza de operação do CT-e não encontrada!");

            Assert.Empty(vendas.Linhas<CTeBO>());
            Assert.Empty(vendas.Linhas<ContaAReceberBO>());
            // The recipient, which a successful save would have created, was not created either.
            Assert.Equal(2, vendas.Linhas<ClienteFornecedorBO>().Count);
        }
    }
}
