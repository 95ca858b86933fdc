/*
 * Tests the stock-card rules that the services rely on. Each test runs its steps through banco.Le
 * on a throwaway database, which is disposed after the test. A card is read with ConsultaFicha for
 * a key and a date, changed with Entrada and Saida, recalculated, and stored with SalvaFicha. The
 * checks cover the moving-average cost of an exit and its recalculation, the refusal of negative
 * balances, and the lock control with its static expiry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Estoques;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Regras das fichas de estoque em que os serviços se apoiam: custo médio, saldo negativo, bloqueio.
    /// </summary>
    public class EstoquesRegrasTests : IDisposable
    {
        private readonly BancoDeTeste banco = new BancoDeTeste();
        private static readonly DateTime Dia = new DateTime(2026, 3, 10);

        public void Dispose()
        {
            banco.Dispose();
        }

        /// <summary>
        /// Every key uses item 7, so the tests vary only the storage location. The lock test passes
        /// the same 7 to the id-list overload.
        /// </summary>
        private static FichaDeEstoqueBO.Chave Chave(int idLocal)
        {
            return new FichaDeEstoqueBO.Chave { IdLocalDeArmazenagem = idLocal, IdItemDeEstoque = 7 };
        }

        [Fact]
        public void SaidaSaiPeloCustoMedioEEntradaPosteriorRefazOCusto()
        {
            var ficha = banco.Le(r =>
            {
                var nova = r.FichasDeEstoque.ConsultaFicha(Chave(1), Dia);
                nova.Entrada("Ajuste", 0, Dia, 10, 1000);
                nova.Entrada("Ajuste", 0, Dia, 10, 1200);
                var saida = nova.Saida("Ajuste", 0, Dia.AddDays(1), 5);
                // The two entries give 20 units worth 2200, an average of 110, so an exit of 5
                // costs 550.
                Assert.Equal(550m, saida.Valor);
                r.FichasDeEstoque.SalvaFicha(nova);
                // uma entrada com data anterior à saída muda o custo médio dela
                var anterior = r.FichasDeEstoque.ConsultaFicha(Chave(1), Dia);
                anterior.Entrada("Ajuste", 0, Dia, 20, 0);
                // The zero-value entry of 20 is dated before the exit. That makes 40 units worth
                // 2200, an average of 55, so the recalculated exit costs 275.
                anterior.Recalcula();
                r.FichasDeEstoque.SalvaFicha(anterior);
                return r.FichasDeEstoque.ConsultaFicha(Chave(1), Dia.AddDays(2));
            });
            // On the card opened two days later, 40 units in minus 5 out leaves 35, and 2200 minus
            // 275 gives the value.
            Assert.Equal(35m, ficha.SaldoInicial);
            Assert.Equal(2200m - 275m, ficha.ValorInicial);
            Assert.Equal(55m, ficha.UltimoCustoMedioDiferenteDeZero);
        }

        [Fact]
        public void SaldoNegativoERecusadoNaSaidaENaExclusaoDaEntrada()
        {
            banco.Le(r =>
            {
                var ficha = r.FichasDeEstoque.ConsultaFicha(Chave(1), Dia);
                var entrada = ficha.Entrada("Ajuste", 0, Dia, 10, 100);
                ficha.Saida("Ajuste", 0, Dia.AddDays(1), 8);
                // Only 2 units remain after the exit of 8, so an exit of 3 would make the balance
                // negative.
                Assert.Throws<InvalidOperationException>(() => ficha.Saida("Ajuste", 0, Dia.AddDays(2), 3));
                ficha.Itens.RemoveAt(ficha.Itens.Count - 1);
                r.FichasDeEstoque.SalvaFicha(ficha);

                // The exit of 8 is still stored, so removing the entry of 10 would leave nothing
                // to cover it, and Valida throws.
                r.MovimentosDeEstoque.ExcluiMovimento(entrada.Id);
                Assert.Throws<InvalidOperationException>(() => r.SaldosDeEstoque.Valida(entrada));
                return 0;
            });
        }

        [Fact]
        public void FichaBloqueadaRecusaOutroBloqueioAteSerLiberadaOuExpirar()
        {
            banco.Le(r =>
            {
                var controle = new FichaDeEstoqueLockControl();
                var chaves = new List<FichaDeEstoqueBO.Chave> { Chave(1), Chave(2) };
                Assert.True(controle.BloqueiaFichas(chaves));
                // The first call already locked location 2 with item 7, so the id-list overload
                // refuses it.
                Assert.False(controle.BloqueiaFichas(new List<int> { 2 }, 7, null));
                controle.DesbloqueiaFichas(chaves);
                Assert.True(controle.BloqueiaFichas(new List<int> { 2 }, 7, null));
                var validade = FichaDeEstoqueLockControl.Validade;
                // Validade is static and shared, so the finally block restores the original value.
                // With zero validity a lock expires at once and can be taken again.
                FichaDeEstoqueLockControl.Validade = TimeSpan.Zero;
                try
                {
                    Assert.True(controle.BloqueiaFichas(new List<int> { 3 }, 7, null));
                    Assert.True(controle.BloqueiaFichas(new List<int> { 3 }, 7, null));
                }
                finally
                {
                    FichaDeEstoqueLockControl.Validade = validade;
                }
                return 0;
            });
        }
    }
}
