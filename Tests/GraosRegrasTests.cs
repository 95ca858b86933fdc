/*
 * Checks the grain rules end to end through `servico`, on the scenario the base class prepares, by
 * reading back the stock movements, balances and rows each save leaves. Silo stock is seeded
 * through `banco.Le` before a load moves it out at average cost. Crop loads enter at the estimated
 * cost for their year and harvest, valued either net or after classification discounts. Each
 * refused save must leave no romaneio, movement or accounting entry behind, even when it fails
 * inside a batch.
 */
using System;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.entity;
using Domain.Estoques;
using Domain.Graos;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Regras em que as tarefas de grãos se apoiam: saída pelo custo médio e entrada pelo custo
    /// estimado da lavoura, descontos da classificação, custo estimado do ano e safra, e as recusas,
    /// que desfazem a gravação inteira.
    /// </summary>
    public class GraosRegrasTests : CenarioDeGraos
    {
        /// <summary>Entradas diretas no silo: 3 kg por 100,00 (custo médio 33,333333).</summary>
        private void Estoque(decimal quantidade, decimal valor)
        {
            // The entry is written inside `banco.Le`, and `SubmitChanges` persists it before the
            // service under test reads the balance; the lambda returns 0 only because `Le` expects
            // a value.
            banco.Le(r =>
            {
                r.MovimentosDeEstoque.SalvaMovimento(new MovimentoDeEstoqueBO { Origem = "Ajuste", Data = Dia, IdLocalDeArmazenagem = 1, IdItemDeEstoque = 1, IsEntrada = true, Quantidade = quantidade, Valor = valor });
                r.SubmitChanges();
                return 0;
            });
        }

        [Fact]
        public void Romaneio_SaidaPeloCustoMedioEAUltimaLevaOValorInteiroDoSaldo()
        {
            Estoque(3, 100);

            // With 3 kg worth 100, the average is 33.333333, so the first kilo leaves silo 1 at
            // 33.33 and enters silo 2 at the same value.
            servico.SalvaRomaneio(Sessao, Romaneio(1, 1, 1, 1, 1));
            Assert.Equal(new[] { 33.33m, 33.33m }, Movimentos("Romaneio").Select(m => m.Valor));

            // The last two kilos take the whole remaining value, 100 - 33.33 = 66.67, rather than
            // 2 × 33.333333. That leaves silo 1 at exactly 0 and silo 2 at 100.
            servico.SalvaRomaneio(Sessao, Romaneio(1, 2, 2, 2, 2, saida: Dia.AddDays(21)));
            Assert.Equal(66.67m, Movimentos("Romaneio").Where(m => m.IdOrigem == 2).Select(m => m.Valor).Distinct().Single());
            Assert.Equal(0m, Saldo(1).Valor);
            Assert.Equal(100m, Saldo(2).Valor);
        }

        [Fact]
        public void Romaneio_DaLavouraEntraPeloCustoEstimadoSemSaida()
        {
            // A load from the field has no source silo, so it produces a single entry and no exit.
            // It is valued at the estimated cost: 19500 × 1.2 = 23400.
            servico.SalvaRomaneio(Sessao, Romaneio(null, 0, 0, 20000, 19500, "LAVOURA", 1));

            var entrada = Movimentos("Romaneio").Single();
            Assert.True(entrada.IsEntrada);
            Assert.Equal(19500m, entrada.Quantidade);
            Assert.Equal(23400m, entrada.Valor);
            Assert.Equal(1.2m, entrada.CustoMedio);
        }

        [Fact]
        public void Romaneio_ItemQueNaoDeduzDescontosMovimentaOPesoLiquido()
        {
            banco.Le(r =>
            {
                // Registers a VERÃO cost of 0.5 for item 2, the year-1 harvest the field load
                // below uses.
                WorkingUnit.GetDb().Banco.Tabela<CustoEstimadoDeProdutoAgricolaBO>().Add(new CustoEstimadoDeProdutoAgricolaBO { Id = 2, IdItemDeEstoque = 2, IdAnoAgricola = 1, Safra = "VERÃO", CustoUnitario = 0.5m });
                return 0;
            });
            var romaneio = Romaneio(null, 0, 0, 20000, 19500, "LAVOURA", 1);
            romaneio.IdItemDeEstoque = 2;

            servico.SalvaRomaneio(Sessao, romaneio);

            // Item 2 takes the 20000 figure rather than 19500, valued at 20000 × 0.5 = 10000.
            Assert.Equal("20000 10000", string.Join(" ", Movimentos("Romaneio").Select(m => m.Quantidade + " " + N(m.Valor))));
        }

        [Fact]
        public void Romaneio_AlteracaoTrocaOsMovimentosERevalidaAOrigemAntiga()
        {
            Estoque(1000, 1200);
            var romaneio = Romaneio(1, 600, 600, 600, 600);
            servico.SalvaRomaneio(Sessao, romaneio);

            // Cutting the loaded weights from 600 to 400 and saving the same romaneio again must
            // replace its movements, not add to them.
            romaneio.PesoLiquidoFinalOrigem = romaneio.PesoLiquidoOrigem = 400;
            romaneio.PesoLiquidoFinalDestino = romaneio.PesoLiquidoDestino = 400;
            servico.SalvaRomaneio(Sessao, romaneio);

            Assert.Equal(new[] { 400m, 400m }, Movimentos("Romaneio").Select(m => m.Quantidade));
            // Silo 1 returns to 1000 - 400 = 600 and silo 2 holds 400, with still only one
            // romaneio row.
            Assert.Equal(600m, Saldo(1).Quantidade);
            Assert.Equal(400m, Saldo(2).Quantidade);
            Assert.Single(Linhas<Romaneio>());
        }

        [Fact]
        public void Romaneio_RecusasNaoGravamNada()
        {
            Estoque(100, 120);

            // Silo 1 holds 100 kg, so moving 150 is refused for lack of balance.
            Assert.Contains("Saldo insuficiente", Assert.ThrowsAny<Exception>(() => servico.SalvaRomaneio(Sessao, Romaneio(1, 150, 150, 150, 150))).Message);
            var semCusto = Romaneio(null, 0, 0, 500, 500, "LAVOURA", 1);
            // No SAFRINHA cost exists for the field load, so it is refused.
            semCusto.Safra = "SAFRINHA";
            Assert.Equal("Custo estimado do produto não cadastrado!", Assert.ThrowsAny<Exception>(() => servico.SalvaRomaneio(Sessao, semCusto)).Message);
            var semItem = Romaneio(1, 10, 10, 10, 10);
            semItem.IdItemDeEstoque = 9;
            Assert.Equal("Item de estoque não encontrado!", Assert.ThrowsAny<Exception>(() => servico.SalvaRomaneio(Sessao, semItem)).Message);
            // An Id with no stored romaneio is refused as an update of a missing record.
            Assert.Equal("Romaneio não encontrado!", Assert.ThrowsAny<Exception>(() => servico.SalvaRomaneio(Sessao, new Romaneio { Id = 5 })).Message);

            // None of the refusals above left a row or movement behind.
            Assert.Empty(Linhas<Romaneio>());
            Assert.Empty(Movimentos("Romaneio"));
            // A session name the service does not know must also make the query throw.
            Assert.ThrowsAny<Exception>(() => servico.ConsultaRomaneio("sessao-desconhecida", 1));
        }

        [Fact]
        public void CargaRecebida_DescontosDasFaixasDaTabela()
        {
            // All four loads weigh 11000 - 1000 = 10000 net. Only T-2 is expected to be
            // discounted: 450 for moisture and 150 for impurity, giving 10000 - 600 = 9400. T-1,
            // at 14 and 1, is not discounted, and neither is T-4, which has no table. T-3 is also
            // expected at zero discount.
            var tabela = Tabela();
            servico.SalvaRomaneiosDeEntrada(Sessao, new[]
            {
                Carga("T-1", tabela, 11000, 1000, 14, 1),
                Carga("T-2", tabela, 11000, 1000, 14.01m, 3),
                Carga("T-3", tabela, 11000, 1000, 18.5m, 3.5m),
                Carga("T-4", null, 11000, 1000, 20, 5)
            });

            Assert.Equal(new[] { "0 0 10000", "450 150 9400", "0 0 10000", "0 0 10000" },
                Linhas<RomaneioDeEntradaBO>().Select(r => r.DescontoDeUmidade + " " + r.DescontoDeImpureza + " " + r.PesoLiquidoFinal));
        }

        [Fact]
        public void CargaRecebida_ItemQueNaoDeduzDescontosEntraComOPesoLiquidoPeloCustoDoPool()
        {
            banco.Le(r =>
            {
                // Only a SAFRINHA cost of 0.55 is registered for item 2.
                WorkingUnit.GetDb().Banco.Tabela<CustoEstimadoDeProdutoAgricolaBO>().Add(new CustoEstimadoDeProdutoAgricolaBO { Id = 2, IdItemDeEstoque = 2, IdAnoAgricola = 1, Safra = "SAFRINHA", CustoUnitario = 0.55m });
                return 0;
            });

            servico.SalvaRomaneiosDeEntrada(Sessao, new[] { Carga("M-1", Tabela(), 21000, 1000, 16, 0, idItem: 2) });

            var entrada = Movimentos(RomaneioDeEntradaBO.OrigemDoDocumento).Single();
            // Item 2 enters the net weight, 21000 - 1000 = 20000, at 20000 × 0.55 = 11000.
            Assert.Equal("20000 11000", entrada.Quantidade + " " + N(entrada.Valor));
            // After the save, a VERÃO cost row for item 2 is expected to carry the same 0.55.
            Assert.Equal(0.55m, Linhas<CustoEstimadoDeProdutoAgricolaBO>().Single(c => c.IdItemDeEstoque == 2 && c.Safra == "VERÃO").CustoUnitario);
        }

        [Fact]
        public void CargasRecebidas_UmaRecusaDesfazOLoteInteiro()
        {
            var tabela = Tabela();
            // Each case pairs a valid T-1 load, which carries 100 of freight, with a failing T-2.
            // The whole batch must fail with a message containing the given text.
            Action<string, RomaneioDeEntradaDTO> recusa = (mensagem, carga) => Assert.Contains(mensagem,
                Assert.ThrowsAny<Exception>(() => servico.SalvaRomaneiosDeEntrada(Sessao, new[] { Carga("T-1", tabela, 30000, 10000, 13, 1, frete: 100), carga })).Message);

            recusa("Tabela de classificação não encontrada!", Carga("T-2", 99, 30000, 10000, 13, 1));
            // Gross equal to tare leaves a net weight that is not positive.
            recusa("não é positivo", Carga("T-2", tabela, 10000, 10000, 13, 1));
            recusa("Item de estoque não encontrado!", Carga("T-2", tabela, 30000, 10000, 13, 1, idItem: 9));
            recusa("Custo estimado do produto não cadastrado!", Carga("T-2", tabela, 30000, 10000, 13, 1, idItem: 2));
            banco.Le(r =>
            {
                // Removing the freight payable account parameter makes a batch that carries
                // freight fail.
                WorkingUnit.GetDb().Banco.Tabela<Domain.Administracao.ParametroDeSistemaBO>().RemoveAll(p => p.Nome == "ID_CONTA_CONTABIL_FRETES_A_PAGAR");
                return 0;
            });
            recusa("sem conta contábil", Carga("T-2", tabela, 30000, 10000, 13, 1));

            // The valid T-1 loads from every failed batch must have been undone as well, including
            // their movements and accounting entries.
            Assert.Empty(Linhas<RomaneioDeEntradaBO>());
            Assert.Empty(Linhas<MovimentoDeEstoqueBO>());
            Assert.Empty(Linhas<LancamentoContabilBO>());
        }

        [Fact]
        public void DeterminacoesECustos_RecusamIdDesconhecido()
        {
            // Ids 4 and 7 do not exist. Saving or deleting them and zeroing their technical losses
            // are refused by name, and a moisture determination with no product is refused before
            // any row is written.
            Assert.Equal("Determinação de umidade não encontrada!", Assert.ThrowsAny<Exception>(() => servico.SalvaDeterminacaoDeUmidade(Sessao, new DeterminacaoDeUmidadeDTO { Id = 4, NomeDoProduto = "SOJA" })).Message);
            Assert.Equal("Determinação de umidade não encontrada!", Assert.ThrowsAny<Exception>(() => servico.ExcluiDeterminacaodeUmidade(Sessao, 4)).Message);
            Assert.Equal("Informe o produto da determinação de umidade!", Assert.ThrowsAny<Exception>(() => servico.SalvaDeterminacaoDeUmidade(Sessao, new DeterminacaoDeUmidadeDTO())).Message);
            Assert.Equal("Custo de armazenagem não encontrado: 7!", Assert.ThrowsAny<Exception>(() => servico.ZeraQuebrasTecnicas(Sessao, new[] { 7 })).Message);
            Assert.Empty(Linhas<DeterminacaoDeUmidadeBO>());
        }
    }
}
