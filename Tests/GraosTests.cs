/*
 * Drives the grain service in process through the helpers inherited from CenarioDeGraos and checks
 * each result against stored rows, stock movements, ledger entries and audit records. Most tests
 * start with RecebeCargas, so its weights and values are the base for the figures asserted later:
 * two own-harvest loads at local 1 (SILO) and one third-party load at local 2 (PORTO). The last
 * test reaches the same service over SOAP through a channel to the test server, so its errors
 * arrive as FaultException.
 */
using System;
using System.Linq;
using System.ServiceModel;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Administracao;
using Domain.ContabilidadeGerencial;
using Domain.entity;
using Domain.Estoques;
using Domain.Graos;
using Domain.IRPF;
using VeldeVik.services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Serviço de grãos (SOAP), um teste por tarefa: tabelas de classificação, romaneios, cargas
    /// recebidas, relatórios, determinações de umidade, custos de armazenagem e classificações.
    /// </summary>
    public class GraosTests : CenarioDeGraos
    {
        /// <summary>Duas cargas da lavoura no silo (28293 kg a 33951,60 e 24850 kg a 29820,00) e uma de terceiros no porto.</summary>
        private void RecebeCargas()
        {
            // The three loads go in one call, so the audit keeps a single row holding ids 1, 2 and
            // 3.
            var tabela = Tabela();
            servico.SalvaRomaneiosDeEntrada(Sessao, new[]
            {
                Carga("T-1", tabela, 45200, 15100, 16.5m, 1.8m, frete: 850),
                Carga("T-2", tabela, 38750, 13900, 13, 0.8m),
                Carga("T-3", tabela, 44980, 15100, 14.5m, 0.5m, "TERCEIROS", 2, data: Dia.AddDays(1))
            });
        }

        [Fact]
        public void TabelaDeClassificacao_SalvaConsultaListaEExclui()
        {
            // Tabela creates the table through the service, which is why the audit below starts
            // with INCLUSÃO. Removing index 3 leaves three bands, so the helper's table has four.
            var id = Tabela();
            var dto = servico.ConsultaTabelaDeClassificacao(Sessao, id);
            dto.Nome = "SOJA 2026";
            dto.Faixas.RemoveAt(3);
            // Saving an existing DTO keeps its id and counts as ALTERAÇÃO. An unknown id such as
            // 99 is refused with a message and is not inserted.
            Assert.Equal(id, servico.SalvaTabelaDeClassificacao(Sessao, dto).Id);

            Assert.Equal(new[] { "SOJA 2026" }, servico.ListaTabelasDeClassificacaoProxy(Sessao).Select(t => t.Nome));
            Assert.Equal(3, servico.ListaTabelasDeClassificacaoDTO(Sessao).Single().Faixas.Count);
            Assert.Equal("Tabela não encontrada!", Assert.ThrowsAny<Exception>(() => servico.SalvaTabelaDeClassificacao(Sessao, new TabelaDeClassificacaoDeGraosDTO { Id = 99, Nome = "X" })).Message);

            servico.ExcluiTabelaDeClassificacao(Sessao, id);
            // Once the table is excluded, the query returns null and does not throw.
            Assert.Null(servico.ConsultaTabelaDeClassificacao(Sessao, id));
            Assert.Equal(new[] { "INCLUSÃO", "ALTERAÇÃO", "EXCLUSÃO" }, Linhas<TransacaoRealizadaBO>().Where(t => t.Modulo == "TABELAS DE CLASSIFICAÇÃO DE GRÃOS").Select(t => t.Operacao));
        }

        [Fact]
        public void CargasRecebidas_EntramEmEstoqueComLancamentosFreteEIrpf()
        {
            RecebeCargas();

            // Net weight is gross minus tare: 45200 - 15100 = 30100. The moisture and impurity
            // discounts of 1355 and 452 then leave 30100 - 1355 - 452 = 28293.
            var carga = servico.ConsultaRomaneioDeEntrada(Sessao, 1);
            Assert.Equal(new[] { 30100m, 1355m, 452m, 28293m }, new[] { carga.PesoLiquido, carga.DescontoDeUmidade, carga.DescontoDeImpureza, carga.PesoLiquidoFinal });
            // Each load enters stock at its own local. The own loads are valued at 1.20 per kg
            // (28293 × 1.2 = 33951.6 and 24850 × 1.2 = 29820), while the third-party load enters
            // as 28535 kg with no value.
            var movimentos = Movimentos(RomaneioDeEntradaBO.OrigemDoDocumento);
            Assert.Equal(new[] { "1 1 28293 33951.6", "2 1 24850 29820", "3 2 28535 0" },
                movimentos.Select(m => m.IdOrigem + " " + m.IdLocalDeArmazenagem + " " + m.Quantidade + " " + N(m.Valor)));
            Assert.True(movimentos.All(m => m.IsEntrada));

            // Only the valued loads get ledger entries, on accounts 10/20. The 850 freight becomes
            // a separate entry on 30/31 and is also the only IRPF entry, booked as an outflow.
            var lancamentos = Linhas<LancamentoContabilBO>();
            Assert.Equal(new[] { "RomaneioDeEntrada 1 10/20 33951.6", "RomaneioDeEntrada 2 10/20 29820", "FreteDeRomaneioDeEntrada 1 30/31 850" },
                lancamentos.Select(l => l.Origem + " " + l.IdOrigem + " " + l.Partidas[0].IdContaContabil + "/" + l.Partidas[1].IdContaContabil + " "
                    + N(l.Partidas[0].ValorDebito)));
            var irpf = Assert.Single(Linhas<LancamentoIRPFBO>());
            Assert.Equal(850m, irpf.ValorSaida);
            Assert.Equal("1,2,3", Linhas<TransacaoRealizadaBO>().Single(t => t.Modulo == "CARGAS DE GRÃOS").Ids);

            // Tickets are matched by number: T-2 finds load 2, and an unknown ticket comes back
            // with id 0, so the output keeps the input's order and length.
            var cooperativa = servico.ConsultaIdsDeRomaneiosAgraria(Sessao, new[] { new RomaneioAgrariaDTO { NumeroDoTicket = "T-2" }, new RomaneioAgrariaDTO { NumeroDoTicket = "X" } });
            Assert.Equal(new[] { 2, 0 }, cooperativa.Select(r => r.Id));
        }

        [Fact]
        public void Romaneio_SaiDaOrigemPeloCustoMedioEEntraNoDestinoPeloValorDaSaida()
        {
            RecebeCargas();

            // This transfer takes 29700 kg out of local 1 and puts 29650 kg into local 2.
            var id = servico.SalvaRomaneio(Sessao, Romaneio(1, 30000, 29700, 29950, 29650)).Id;

            // The exit is priced at local 1's average cost, 63771.60 / 53143 = 1.20 per kg, giving
            // 29700 × 1.2 = 35640. The entry carries the same 35640 even though 50 kg fewer
            // arrive.
            var movimentos = Movimentos("Romaneio");
            Assert.Equal(new[] { "1 False 29700 35640", "2 True 29650 35640" },
                movimentos.Select(m => m.IdLocalDeArmazenagem + " " + m.IsEntrada + " " + m.Quantidade + " " + N(m.Valor)));
            // Local 1 keeps 53143 - 29700 = 23443 kg, worth 63771.60 - 35640 = 28131.60.
            Assert.Equal(53143m - 29700, Saldo(1).Quantidade);
            Assert.Equal(63771.60m - 35640, Saldo(1).Valor);

            var romaneio = servico.ConsultaRomaneio(Sessao, id);
            Assert.Equal(29650m, romaneio.PesoLiquidoFinalDestino);
            Assert.Null(servico.ConsultaRomaneio(Sessao, 99));
            Assert.Equal(new[] { "PORTO" }, servico.ListaLocaisDeDestinoDosRomaneios(Sessao));
            Assert.Equal(new[] { "CARLOS 1 JKL7M89", "JOÃO 3 ABC1D23" }, servico.ListaMotoristas(Sessao).Select(m => m.Nome + " " + m.NumeroDeCargas + " " + string.Join(",", m.Placas)));
            // The load tree counts only received loads: 3 loads whose final weights add up to
            // 28293 + 24850 + 28535 = 81678. The transfer is not counted.
            var cultura = servico.ConsultaArvoreDeCargas(Sessao).Nos.Single().Nos.Single().Nos.Single();
            Assert.Equal("SOJA 3 81678", cultura.Descricao + " " + cultura.NumeroDeCargas + " " + cultura.PesoLiquidoFinal);
            var cargas = servico.ListaCargasPorAnoSafraProduto(Sessao, 1, "VERÃO", 1);
            Assert.Equal(new[] { "T-1", "T-2", "T-3" }, cargas.Romaneios.Select(r => r.NumeroDoTicket));
            // This total is taken before discounts: 30100 + 24850 + 29880 = 84830.
            Assert.Equal(84830m, cargas.PesoLiquido);
        }

        [Fact]
        public void Relatorios_SaoCalculadosDasCargasGravadas()
        {
            RecebeCargas();
            servico.SalvaRomaneio(Sessao, Romaneio(1, 30000, 29700, 29950, 29650));

            // Each local shows received, transfer in, transfer out and balance. Local 2 ends at
            // 28535 + 29650 = 58185.
            Assert.Equal(new[] { "1 53143 0 29700 23443", "2 28535 29650 0 58185" }, servico.ListaMovimentacaoDeGraos(Sessao, 1, "VERÃO").OrderBy(l => l.IdLocalDeArmazenagem)
                .Select(l => l.IdLocalDeArmazenagem + " " + l.Recebido + " " + l.EntradasPorRomaneio + " " + l.SaidasPorRomaneio + " " + l.Saldo));
            // The percentage is the total discount over net weight, rounded to two places: (1355 +
            // 452) / 30100 ≈ 6.00, and for the third load (29880 - 28535) / 29880 ≈ 4.50. Load 2
            // had no discount.
            Assert.Equal(new[] { 6.00m, 0, 4.50m }, servico.ListaDescontosPorCarga(Sessao, 1, 1).Select(d => d.PercentualDeDesconto));

            var colheita = servico.MontaRelatorioDeEvolucaoDeColheita(Sessao, 1, "VERÃO");
            // A single day holding 53143 kg means only the two own-harvest loads count here. In 60
            // kg sacks that is 53143 / 60 ≈ 885.72.
            Assert.Equal("53143 885.72", colheita.Dias.Single().AcumuladoEmKg + " " + N(colheita.TotalEmSacas));

            var painel = servico.MontaPainelDaRecepcaoDeGraos(Sessao, Dia, Dia.AddDays(5), new[] { 1 }, null);
            // The discounts are the gap between the two weights: 84830 - 81678 = 3152.
            Assert.Equal("3 84830 3152 81678", painel.NumeroDeCargas + " " + painel.PesoLiquido + " " + painel.Descontos + " " + painel.PesoLiquidoFinal);
            // Moisture is weighted by net weight: (16.5 × 30100 + 13 × 24850) / 54950 ≈ 14.92, not
            // the plain mean of 14.75.
            Assert.Equal(14.92m, painel.Linhas.Single(l => l.IdLocalDeArmazenagem == 1).UmidadeMedia);
            // With the first list empty and {2} in the second, only one load is counted.
            Assert.Equal(1, servico.MontaPainelDaRecepcaoDeGraos(Sessao, Dia, Dia.AddDays(5), new int[0], new[] { 2 }).NumeroDeCargas);

            var producao = servico.ConsultaProducaoPorTipo(Sessao, new FiltroDeProducaoPorTipoDTO { IdAnoAgricola = 1, Safra = "VERÃO" });
            // Each share is taken of the total final weight: 53143 / 81678 ≈ 65.06% and 28535 /
            // 81678 ≈ 34.94%.
            Assert.Equal(new[] { "LAVOURA 53143 65.06", "TERCEIROS 28535 34.94" }, producao.Tipos.Select(t => t.Tipo + " " + t.PesoLiquidoFinal + " " + N(t.Percentual)));
        }

        [Fact]
        public void DeterminacoesDeUmidade_SalvaImportaListaEExclui()
        {
            var primeira = new DeterminacaoDeUmidadeDTO { DataEHora = Dia, NomeDoProduto = "SOJA", NumeroDaAmostra = "A-1", Umidade = 16.5m };
            // The first save gets id 1 and comes back with a TimeStamp.
            var identificador = servico.SalvaDeterminacaoDeUmidade(Sessao, primeira);
            Assert.Equal(1, identificador.Id);
            Assert.NotNull(identificador.TimeStamp);

            // The first entry is identical to the sample already saved and gets no new id. Only
            // the other two are added, as ids 2 and 3.
            var importadas = servico.SalvaDeterminacoesDeUmidade(Sessao, new[]
            {
                new DeterminacaoDeUmidadeDTO { DataEHora = Dia, NomeDoProduto = "SOJA", NumeroDaAmostra = "A-1", Umidade = 16.5m },
                new DeterminacaoDeUmidadeDTO { DataEHora = Dia.AddHours(2), NomeDoProduto = "SOJA", NumeroDaAmostra = "A-2", Umidade = 15.2m, IdRomaneioDeEntrada = 7 },
                new DeterminacaoDeUmidadeDTO { DataEHora = Dia.AddDays(40), NomeDoProduto = "MILHO", NumeroDaAmostra = "M-1", Umidade = 18 }
            }).ToList();
            Assert.Equal(new[] { 2, 3 }, importadas.Select(d => d.Id));

            // Sample 2, taken two hours into the day, is still returned for the period Dia to Dia,
            // so the end date covers the whole day. The MILHO sample 40 days later falls outside.
            Assert.Equal(new[] { 1, 2 }, servico.ListaDeterminacoesDeUmidade(Sessao, Dia, Dia).Select(d => d.Id));
            // Sample 2 is tied to load 7, so only 1 counts as unlinked. The lowercase "soja" still
            // matches SOJA.
            Assert.Equal(new[] { 1 }, servico.ListaDeterminacoesDeUmidadeSemVinculo(Sessao, "soja").Select(d => d.Id));
            primeira.Umidade = 16.1m;
            // Saving the same DTO again updates row 1, audited as ALTERAÇÃO, and adds no row.
            servico.SalvaDeterminacaoDeUmidade(Sessao, primeira);
            Assert.Equal(16.1m, servico.ConsultaDeterminacaoDeUmidade(Sessao, 1).Umidade);

            servico.ExcluiDeterminacaodeUmidade(Sessao, 3);
            Assert.Null(servico.ConsultaDeterminacaoDeUmidade(Sessao, 3));
            // The import is audited once, with both of its ids on that single row.
            Assert.Equal(new[] { "INCLUSÃO 1", "IMPORTAÇÃO DE ARQUIVO 2,3", "ALTERAÇÃO 1", "EXCLUSÃO 3" },
                Linhas<TransacaoRealizadaBO>().Where(t => t.Modulo == "DETERMINAÇÕES DE UMIDADE").Select(t => t.Operacao + " " + t.Ids));
        }

        [Fact]
        public void CustosDeArmazenagem_ArvoreZeraEExcluiQuebrasECustos()
        {
            // Costs, movements and entries are written straight into the tables without going
            // through the service. Only costs 1 and 2 get a ledger entry.
            banco.Le(r =>
            {
                var db = WorkingUnit.GetDb().Banco;
                db.Tabela<CustoDeArmazenagemBO>().AddRange(new[]
                {
                    new CustoDeArmazenagemBO { Id = 1, IdLocalDeArmazenagem = 1, IdItemDeEstoque = 1, Valor = 1850, QuantidadeDeQuebraTecnica = 120, ValorDeQuebraTecnica = 144 },
                    new CustoDeArmazenagemBO { Id = 2, IdLocalDeArmazenagem = 1, IdItemDeEstoque = 1, Valor = 960, QuantidadeDeQuebraTecnica = 80, ValorDeQuebraTecnica = 96 },
                    new CustoDeArmazenagemBO { Id = 3, IdLocalDeArmazenagem = 2, IdItemDeEstoque = 2, Valor = 420 }
                });
                foreach (var id in new[] { 1, 2 })
                {
                    r.MovimentosDeEstoque.SalvaMovimento(new MovimentoDeEstoqueBO { Origem = "Custo quebra técnica", IdOrigem = id, Data = Dia, IdLocalDeArmazenagem = 1, IdItemDeEstoque = 1, Quantidade = 10 });
                    r.LancamentosContabeis.Salva(new LancamentoContabilBO { Origem = "Custo quebra técnica", IdOrigem = id, DataReferencia = Dia });
                }
                r.MovimentosDeEstoque.SalvaMovimento(new MovimentoDeEstoqueBO { Origem = "Custo quebra técnica", IdOrigem = 3, Data = Dia, IdLocalDeArmazenagem = 2, IdItemDeEstoque = 2, Quantidade = 1 });
                r.SubmitChanges();
                return 0;
            });

            var arvore = servico.CarregaArvoreDeCustosDeArmazenagem(Sessao);
            // Each local sums its costs: SILO has 1850 + 960 = 2810 over two costs, and PORTO has
            // 420 over one.
            Assert.Equal(new[] { "SILO 2810 2", "PORTO 420 1" }, arvore.Locais.Select(l => l.Nome + " " + l.Valor + " " + l.Itens.Single().Custos.Count));

            // Zeroing clears cost 1's loss quantity and value. Deleting losses 1 and 2 removes
            // their movements and entries but leaves cost 2's 80/96 as they were. Deleting cost 3
            // removes the row, yet its movement stays.
            servico.ZeraQuebrasTecnicas(Sessao, new[] { 1 });
            servico.ExcluiQuebrasTecnicas(Sessao, new[] { 1, 2 });
            servico.ExcluiCustosDeArmazenagem(Sessao, new[] { 3 });

            Assert.Equal(new[] { "1 0 0", "2 80 96" }, Linhas<CustoDeArmazenagemBO>().Select(c => c.Id + " " + c.QuantidadeDeQuebraTecnica + " " + c.ValorDeQuebraTecnica));
            Assert.Equal(new[] { 3 }, Movimentos("Custo quebra técnica").Select(m => m.IdOrigem));
            Assert.Empty(Linhas<LancamentoContabilBO>());
        }

        [Fact]
        public void ClassificacoesDeProdutos_ListaSemVinculoConsultaEExclui()
        {
            banco.Le(r =>
            {
                var db = WorkingUnit.GetDb().Banco;
                // Classifications 1–2 are reception and 3–4 are shipment, all for culture 1.
                // Number 5 is reception for culture 2, so it never appears in culture 1's lists.
                foreach (var c in new[] { (1, "RECEPCAO"), (2, "RECEPCAO"), (3, "EXPEDICAO"), (4, "EXPEDICAO") })
                    db.Tabela<ClassificacaoDeProdutoBO>().Add(new ClassificacaoDeProdutoBO { Id = c.Item1, IdCultura = 1, Tipo = c.Item2, Data = Dia.AddDays(c.Item1) });
                db.Tabela<ClassificacaoDeProdutoBO>().Add(new ClassificacaoDeProdutoBO { Id = 5, IdCultura = 2, Tipo = "RECEPCAO" });
                return 0;
            });
            // Load T-1 takes reception 1 and the romaneio takes shipment 4, which leaves 2 and 3
            // as the only unlinked classifications of culture 1.
            var carga = Carga("T-1", null, 30000, 10000, 13, 1);
            carga.IdClassificacaoDeProduto = 1;
            servico.SalvaRomaneiosDeEntrada(Sessao, new[] { carga });
            var romaneio = Romaneio(null, 0, 0, 1000, 1000, "LAVOURA", 1);
            romaneio.IdClassificacaoDeProduto = 4;
            servico.SalvaRomaneio(Sessao, romaneio);

            Assert.Equal(new[] { 2 }, servico.ListaClassificacoesDeProdutosSemVinculo(Sessao, 1).Classificacoes.Select(c => c.Id));
            Assert.Equal(new[] { 3 }, servico.ListaClassificacoesDeExpedicaoDeProdutosSemVinculo(Sessao, 1).Classificacoes.Select(c => c.Id));
            Assert.Equal(1, servico.ConsultaClassificacaoDeProduto(Sessao, 4).IdRomaneio);

            servico.ExcluiClassificacoesDeProdutos(Sessao, new[] { 2, 3 });
            // Excluding 2 and 3 leaves the two linked classifications and the one from the other
            // culture.
            Assert.Equal(new[] { 1, 4, 5 }, Linhas<ClassificacaoDeProdutoBO>().Select(c => c.Id));
        }

        [Fact]
        public void Romaneio_PeloProgramaIniciadoEmSoap()
        {
            // Raising MaxReceivedMessageSize to int.MaxValue stops the binding's default limit
            // from rejecting larger replies.
            var fabrica = new ChannelFactory<IGraosService>(new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue }, ServidorDeTeste.EnderecoBase + "GraosService.svc");
            var cliente = fabrica.CreateChannel();
            try
            {
                var id = cliente.SalvaRomaneio(Sessao, Romaneio(null, 0, 0, 20000, 19500, "LAVOURA", 1)).Id;
                var romaneio = cliente.ConsultaRomaneio(Sessao, id);
                Assert.Equal(id, romaneio.Id);
                Assert.Equal(19500m, romaneio.PesoLiquidoFinalDestino);
                // Local 1's value of 23400 equals 19500 × 1.20.
                Assert.Equal(23400m, Saldo(1).Valor);
                // Service errors cross the wire as FaultException, with the service's own message
                // inside the fault text.
                Assert.Contains("Romaneio não encontrado!", Assert.ThrowsAny<FaultException>(() => cliente.SalvaRomaneio(Sessao, new Romaneio { Id = 77 })).Message);
            }
            finally
            {
                // Abort tears the channel down at once and skips the graceful close, which would
                // throw on a faulted channel.
                fabrica.Abort();
            }
        }
    }
}
