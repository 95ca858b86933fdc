/*
 * Posts stock movement documents (transfer, processing, manufacture and adjustment) to
 * EstoquesAPIService and checks the stock cards, the accounting entries and the read endpoints
 * against averages worked out by hand. Items are created with an accounting account id, and that
 * id then appears as the item's account in the generated entries. Opening stock is written
 * straight on the card as an entry dated Dia, documents are dated on or after it, and balances are
 * read at Fim so they include every movement. Several tests check that a refused document writes
 * nothing and leaves the cards free, by posting an accepted document right after the refusal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.Estoques;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Documentos de movimentação de estoque pelo programa iniciado (HTTP): transferência,
    /// beneficiamento, fabricação e ajuste; saldos, valores e lançamentos conferidos com as entradas.
    /// </summary>
    public class EstoquesMovimentosTests : IDisposable
    {
        private const string Servico = "EstoquesAPIService";
        /// <summary>
        /// Date of every opening entry; documents use this day or later ones.
        /// </summary>
        private static readonly DateTime Dia = new DateTime(2026, 3, 10);
        /// <summary>
        /// Lies after every document, so reading a card at this date gives the balance after all
        /// movements.
        /// </summary>
        private static readonly DateTime Fim = new DateTime(2100, 1, 1);

        private readonly BancoDeTeste banco = new BancoDeTeste();

        public void Dispose()
        {
            banco.Dispose();
        }

        private string Sessao
        {
            get { return banco.Sessao.SessionId; }
        }

        /// <summary>
        /// Every call in this class adds the test session to the path.
        /// </summary>
        private ApiResponseDTO Posta(string caminho, object corpo)
        {
            return ServidorDeTeste.Posta(Servico, caminho + "/" + Sessao, corpo);
        }

        private static void Sucesso(ApiResponseDTO resposta)
        {
            Assert.True(resposta.IsSucesso, resposta.Mensagem);
        }

        /// <summary>Um item de estoque com a conta contábil do seu estoque.</summary>
        private int Item(string nome, int idConta)
        {
            return banco.Le(r =>
            {
                // The tests expect idConta to be this item's account in generated entries, for
                // example 101 credited when SOJA SUJA is consumed.
                var item = new ItemDeEstoqueBO { Nome = nome, IdTipo = 1, IdContaContabil = idConta };
                r.ItensDeEstoque.Salva(item);
                r.SubmitChanges();
                return item.Id;
            });
        }

        /// <summary>
        /// Saves a lot for the item through the repository and returns its Id, read after
        /// SubmitChanges.
        /// </summary>
        private int Lote(int idItem, string numero)
        {
            return banco.Le(r =>
            {
                var lote = new LoteDeEstoqueBO { IdItemDeEstoque = idItem, Numero = numero };
                r.LotesDeEstoque.SalvaLote(lote);
                r.SubmitChanges();
                return lote.Id;
            });
        }

        /// <summary>Estoque inicial: uma entrada no dia.</summary>
        private void Entrada(int idLocal, int idItem, decimal quantidade, decimal valor, int? idLote = null)
        {
            banco.Le(r =>
            {
                // Loads the card for local, item and lot as of Dia, adds an "Ajuste" entry with
                // quantity and total value, and saves it. Two calls for the same key add up, which
                // the transfer test relies on.
                var ficha = r.FichasDeEstoque.ConsultaFicha(new FichaDeEstoqueBO.Chave { IdLocalDeArmazenagem = idLocal, IdItemDeEstoque = idItem, IdLote = idLote }, Dia);
                ficha.Entrada("Ajuste", 0, Dia, quantidade, valor);
                r.FichasDeEstoque.SalvaFicha(ficha);
                r.SubmitChanges();
                return 0;
            });
        }

        /// <summary>Saldo em quantidade e valor da ficha depois de todos os movimentos.</summary>
        private (decimal Quantidade, decimal Valor) Saldo(int idLocal, int idItem, int? idLote = null)
        {
            // The card's opening balance at Fim equals its closing balance, because every document
            // is dated long before that.
            var ficha = banco.Le(r => r.FichasDeEstoque.ConsultaFicha(new FichaDeEstoqueBO.Chave { IdLocalDeArmazenagem = idLocal, IdItemDeEstoque = idItem, IdLote = idLote }, Fim));
            return (ficha.SaldoInicial, ficha.ValorInicial);
        }

        private LancamentoContabilBO Lancamento(string origem, int idOrigem)
        {
            // Looks up the entry by origin name and document id. It returns null once the document
            // is deleted.
            return banco.Le(r => r.LancamentosContabeis.Consulta(origem, idOrigem));
        }

        /// <summary>Débito menos crédito de cada conta do lançamento.</summary>
        private static Dictionary<int, decimal> Saldos(LancamentoContabilBO lancamento)
        {
            // For each account, sums debit minus credit over the entry's lines, so debited
            // accounts come out positive and credited ones negative.
            return lancamento.Partidas.GroupBy(p => p.IdContaContabil).ToDictionary(g => g.Key, g => g.Sum(p => p.ValorDebito - p.ValorCredito));
        }

        [Fact]
        public void TransferenciaLevaQuantidadeEValorPeloCustoMedioEAlteracaoRefazOsSaldos()
        {
            var idItem = Item("SEMENTE", 101);
            var idLote = Lote(idItem, "L1");
            Entrada(1, idItem, 10, 1000, idLote);
            Entrada(1, idItem, 10, 1200, idLote);
            // Two entries of 10 units, worth 1000 and 1200, give 20 units worth 2200, an average
            // of 110 per unit.
            var custoMedio = 2200m / 20;

            var transferencia = new TransferenciaDeEstoqueDTO { DataReferencia = Dia.AddDays(1), IdLocalDeOrigem = 1, IdLocalDeDestino = 2, IdItemDeEstoque = idItem, IdLote = idLote, Quantidade = 5 };
            // Moving 5 units leaves 15 worth 2200 − 550 = 1650 at the origin and 5 worth 550 at
            // the destination, recorded as two movements.
            Sucesso(Posta("SalvaTransferenciaDeEstoque", transferencia));
            Assert.Equal((15m, 2200m - 5 * custoMedio), Saldo(1, idItem, idLote));
            Assert.Equal((5m, 5 * custoMedio), Saldo(2, idItem, idLote));
            var movimentos = banco.Le(r => r.MovimentosDeEstoque.ListaMovimentos("Transferência", 1).ToList());
            Assert.Equal(2, movimentos.Count);

            // a alteração volta a bloquear as mesmas fichas: o bloqueio anterior foi liberado
            transferencia.Id = 1;
            // Saving again with Id 1 (the transfer just saved) and 8 units replaces the old
            // movements instead of adding to them. The origin then holds 12 worth 1320 and the
            // destination 8 worth 880, still in two movements.
            transferencia.Quantidade = 8;
            Sucesso(Posta("SalvaTransferenciaDeEstoque", transferencia));
            Assert.Equal((12m, 2200m - 8 * custoMedio), Saldo(1, idItem, idLote));
            Assert.Equal((8m, 8 * custoMedio), Saldo(2, idItem, idLote));
            Assert.Equal(2, banco.Le(r => r.MovimentosDeEstoque.ListaMovimentos("Transferência", 1).Count()));
        }

        [Fact]
        public void TransferenciaAlemDoSaldoERecusadaSemGravarNadaNemPrenderAsFichas()
        {
            var idItem = Item("ADUBO", 101);
            Entrada(1, idItem, 10, 100);

            // Asking for 11 against a balance of 10 is refused. No transfer 1 exists afterwards
            // and both cards keep their balances.
            var resposta = Posta("SalvaTransferenciaDeEstoque", new TransferenciaDeEstoqueDTO { DataReferencia = Dia, IdLocalDeOrigem = 1, IdLocalDeDestino = 2, IdItemDeEstoque = idItem, Quantidade = 11 });

            Assert.False(resposta.IsSucesso);
            Assert.Contains("Saldo insuficiente", resposta.Mensagem);
            Assert.Null(banco.Le(r => r.TransferenciasDeEstoque.Consulta(1)));
            Assert.Equal((10m, 100m), Saldo(1, idItem));
            Assert.Equal((0m, 0m), Saldo(2, idItem));

            // a recusa liberou as fichas: a transferência do saldo é aceita logo em seguida
            Sucesso(Posta("SalvaTransferenciaDeEstoque", new TransferenciaDeEstoqueDTO { DataReferencia = Dia, IdLocalDeOrigem = 1, IdLocalDeDestino = 2, IdItemDeEstoque = idItem, Quantidade = 10 }));
            // Transferring all 10 units carries the whole value of 100 to the destination.
            Assert.Equal((10m, 100m), Saldo(2, idItem));
        }

        /// <summary>
        /// Template for the processing tests. On the day after Dia it consumes 80 SOJA SUJA and 10
        /// MILHO at local 1 and produces 60 SOJA LIMPA and 20 RESIDUO at local 2, sharing the cost
        /// 70% and 30%.
        /// </summary>
        private BeneficiamentoDTO Beneficiamento(int idSoja, int idMilho, int idLimpa, int idResiduo)
        {
            return new BeneficiamentoDTO
            {
                Data = Dia.AddDays(1),
                Insumos =
                {
                    new BeneficiamentoDTO.ItemDTO { IdLocalDeArmazenagem = 1, IdItemDeEstoque = idSoja, Quantidade = 80 },
                    new BeneficiamentoDTO.ItemDTO { IdLocalDeArmazenagem = 1, IdItemDeEstoque = idMilho, Quantidade = 10 }
                },
                Produtos =
                {
                    new BeneficiamentoDTO.ItemDTO { IdLocalDeArmazenagem = 2, IdItemDeEstoque = idLimpa, Quantidade = 60, PercentualDoCusto = 70 },
                    new BeneficiamentoDTO.ItemDTO { IdLocalDeArmazenagem = 2, IdItemDeEstoque = idResiduo, Quantidade = 20, PercentualDoCusto = 30 }
                }
            };
        }

        [Fact]
        public void BeneficiamentoConsomeInsumosRepartindoOCustoEntreOsProdutos()
        {
            int idSoja = Item("SOJA SUJA", 101), idMilho = Item("MILHO", 102), idLimpa = Item("SOJA LIMPA", 103), idResiduo = Item("RESIDUO", 104);
            Entrada(1, idSoja, 100, 1000);
            Entrada(1, idMilho, 20, 100);
            // Inputs are taken at average cost: soja 1000/100 = 10, milho 100/20 = 5, so 80·10 +
            // 10·5 = 850.
            var custo = 80 * 10m + 10 * 5m;

            var id = Posta("Beneficiamentos/Salva", Beneficiamento(idSoja, idMilho, idLimpa, idResiduo)).Dados<IdentificadorDTO>().Id;

            // The inputs keep 20 units worth 200 and 10 worth 50. SOJA LIMPA gets 850 × 0.7
            // rounded, which is 595, and RESIDUO gets the remainder 850 − 595 = 255, so the two
            // shares add up to the full cost.
            Assert.Equal((20m, 200m), Saldo(1, idSoja));
            Assert.Equal((10m, 50m), Saldo(1, idMilho));
            Assert.Equal((60m, Math.Round(custo * 0.7m, 2)), Saldo(2, idLimpa));
            Assert.Equal((20m, custo - Math.Round(custo * 0.7m, 2)), Saldo(2, idResiduo));
            // The entry debits product accounts 103 and 104 by their shares and credits input
            // accounts 101 and 102 by the consumed values.
            var lancamento = Lancamento("Beneficiamento", id);
            Assert.Equal(new Dictionary<int, decimal> { [103] = 595, [104] = 255, [101] = -800, [102] = -50 }, Saldos(lancamento));

            // The read endpoint reports the same value on each line. Lista returns only documents
            // dated inside the given period.
            var consultado = Posta("Beneficiamentos/Consulta", id).Dados<BeneficiamentoDTO>();
            Assert.Equal(new[] { 800m, 50m }, consultado.Insumos.Select(i => i.Valor));
            Assert.Equal(new[] { 595m, 255m }, consultado.Produtos.Select(i => i.Valor));
            Assert.Single(Posta("Beneficiamentos/Lista", new BasicPeriodoDTO(Dia, Dia.AddDays(1))).Dados<List<BeneficiamentoDTO>>());
            Assert.Empty(Posta("Beneficiamentos/Lista", new BasicPeriodoDTO(Dia.AddDays(2), Dia.AddDays(3))).Dados<List<BeneficiamentoDTO>>());

            // Deleting the document restores the input cards to their opening balance, empties the
            // product cards and removes the entry, and Consulta then returns null data.
            Sucesso(Posta("Beneficiamentos/Exclui", id));
            Assert.Equal((100m, 1000m), Saldo(1, idSoja));
            Assert.Equal((0m, 0m), Saldo(2, idLimpa));
            Assert.Null(Lancamento("Beneficiamento", id));
            Assert.Null(Posta("Beneficiamentos/Consulta", id).Dados<BeneficiamentoDTO>());
        }

        [Fact]
        public void AlteracaoDoBeneficiamentoRevalidaAsFichasQueDeixaDeTocar()
        {
            int idSoja = Item("SOJA SUJA", 101), idMilho = Item("MILHO", 102), idLimpa = Item("SOJA LIMPA", 103), idResiduo = Item("RESIDUO", 104);
            Entrada(1, idSoja, 100, 1000);
            Entrada(1, idMilho, 20, 100);
            var dto = Beneficiamento(idSoja, idMilho, idLimpa, idResiduo);
            // The first save stores the document, and keeping its returned Id makes the later
            // posts updates.
            dto.Id = Posta("Beneficiamentos/Salva", dto).Dados<IdentificadorDTO>().Id;
            // parte da soja limpa sai depois do beneficiamento
            Sucesso(Posta("SalvaTransferenciaDeEstoque", new TransferenciaDeEstoqueDTO { DataReferencia = Dia.AddDays(2), IdLocalDeOrigem = 2, IdLocalDeDestino = 3, IdItemDeEstoque = idLimpa, Quantidade = 50 }));

            // 60 units produced minus 50 transferred out leaves 10 SOJA LIMPA at local 2.
            var saldoDaSojaLimpa = Saldo(2, idLimpa);
            Assert.Equal(10m, saldoDaSojaLimpa.Quantidade);

            // sem a soja limpa o beneficiamento deixaria a sua ficha negativa
            dto.Produtos.RemoveAt(0);
            // With SOJA LIMPA removed, RESIDUO takes the whole cost. The local 2 card would lose
            // the 60 units while the later transfer of 50 still leaves it, so it would fall to −50
            // and the update is refused.
            dto.Produtos[0].PercentualDoCusto = 100;
            var resposta = Posta("Beneficiamentos/Salva", dto);

            Assert.False(resposta.IsSucesso);
            Assert.Contains("Saldo insuficiente", resposta.Mensagem);
            // The refusal leaves both product cards as they were before the attempt, including
            // RESIDUO with 20 units worth 255.
            Assert.Equal(saldoDaSojaLimpa, Saldo(2, idLimpa));
            Assert.Equal((20m, 255m), Saldo(2, idResiduo));

            // a recusa liberou as fichas: o beneficiamento que cabe no saldo é aceito logo em seguida
            dto.Produtos.Insert(0, new BeneficiamentoDTO.ItemDTO { IdLocalDeArmazenagem = 2, IdItemDeEstoque = idLimpa, Quantidade = 50, PercentualDoCusto = 70 });
            // Putting back 50 units at 70% exactly covers the later transfer, so the card ends at
            // zero and the update is accepted.
            dto.Produtos[1].PercentualDoCusto = 30;
            Sucesso(Posta("Beneficiamentos/Salva", dto));
        }

        [Fact]
        public void PercentuaisDoCustoDosProdutosDevemSomarCem()
        {
            int idSoja = Item("SOJA SUJA", 101), idMilho = Item("MILHO", 102), idLimpa = Item("SOJA LIMPA", 103), idResiduo = Item("RESIDUO", 104);
            Entrada(1, idSoja, 100, 1000);
            Entrada(1, idMilho, 20, 100);
            var dto = Beneficiamento(idSoja, idMilho, idLimpa, idResiduo);
            // 70 + 20 = 90, so the save is refused with a message citing 100, and the input card
            // is untouched.
            dto.Produtos[1].PercentualDoCusto = 20;

            var resposta = Posta("Beneficiamentos/Salva", dto);

            Assert.False(resposta.IsSucesso);
            Assert.Contains("100", resposta.Mensagem);
            Assert.Equal((100m, 1000m), Saldo(1, idSoja));
        }

        /// <summary>
        /// Builds a manufacture dated the day after Dia for the given quantity of a product at
        /// idLocal. Each ingredient is taken from its own local.
        /// </summary>
        private static FabricacaoDTO Fabricacao(int idLocal, int idProduto, decimal quantidade, params (int IdLocal, int IdItem, decimal Quantidade)[] ingredientes)
        {
            return new FabricacaoDTO
            {
                Data = Dia.AddDays(1),
                IdLocalDeArmazenagem = idLocal,
                IdItemDeEstoque = idProduto,
                Quantidade = quantidade,
                Ingredientes = ingredientes.Select(i => new FabricacaoDTO.IngredienteDTO { IdLocalDeArmazenagem = i.IdLocal, IdItemDeEstoque = i.IdItem, Quantidade = i.Quantidade }).ToList()
            };
        }

        [Fact]
        public void FabricacaoDaAoProdutoOCustoDosIngredientes()
        {
            int idFarelo = Item("FARELO", 101), idMilho = Item("MILHO", 102), idRacao = Item("RACAO", 103);
            Entrada(1, idFarelo, 100, 1000);
            Entrada(2, idMilho, 50, 250);

            // Farelo costs 10 per unit and milho 5, so 30 farelo (300) plus 20 milho (100) give 10
            // RACAO worth 400 at local 3.
            var dto = Fabricacao(3, idRacao, 10, (1, idFarelo, 30), (2, idMilho, 20));
            var id = Posta("Fabricacoes/SalvaFabricacao", dto).Dados<IdentificadorDTO>().Id;

            Assert.Equal((70m, 700m), Saldo(1, idFarelo));
            Assert.Equal((30m, 150m), Saldo(2, idMilho));
            Assert.Equal((10m, 400m), Saldo(3, idRacao));
            // The entry debits the product account 103 by 400 and credits each ingredient account
            // by its value. Consulta reports the same total and per-ingredient values.
            Assert.Equal(new Dictionary<int, decimal> { [103] = 400, [101] = -300, [102] = -100 }, Saldos(Lancamento("Fabricação", id)));
            var consultada = Posta("Fabricacoes/Consulta", id).Dados<FabricacaoDTO>();
            Assert.Equal(400m, consultada.Valor);
            Assert.Equal(new[] { 300m, 100m }, consultada.Ingredientes.Select(i => i.Valor));

            // a alteração troca os movimentos e o lançamento
            dto.Id = id;
            // Raising farelo to 40 replaces the earlier movements. Farelo then holds 60 worth 600,
            // RACAO holds 10 worth 400 + 100 = 500, and the new entry debits 500.
            dto.Ingredientes[0].Quantidade = 40;
            Sucesso(Posta("Fabricacoes/SalvaFabricacao", dto));
            Assert.Equal((60m, 600m), Saldo(1, idFarelo));
            Assert.Equal((10m, 500m), Saldo(3, idRacao));
            Assert.Equal(500m, Lancamento("Fabricação", id).Partidas.Sum(p => p.ValorDebito));

            // After the deletion the cards return to their opening balance and the entry is gone.
            // Lista with a null period then returns an empty list.
            Assert.Single(Posta("Fabricacoes/Lista", new BasicPeriodoDTO(Dia, Dia.AddDays(1))).Dados<List<FabricacaoDTO>>());
            Sucesso(Posta("Fabricacoes/Exclui", id));
            Assert.Equal((100m, 1000m), Saldo(1, idFarelo));
            Assert.Equal((0m, 0m), Saldo(3, idRacao));
            Assert.Null(Lancamento("Fabricação", id));
            Assert.Empty(Posta("Fabricacoes/Lista", null).Dados<List<FabricacaoDTO>>());
        }

        [Fact]
        public void FabricacoesEmLoteUsamOProdutoDaAnteriorPeloSeuCusto()
        {
            int idFarelo = Item("FARELO", 101), idMilho = Item("MILHO", 102), idRacao = Item("RACAO", 103), idSuplemento = Item("SUPLEMENTO", 104);
            Entrada(1, idFarelo, 100, 1000);
            Entrada(1, idMilho, 50, 250);

            // a segunda consome metade da ração que a primeira fabrica
            var lote = new List<FabricacaoDTO>
            {
                Fabricacao(2, idRacao, 10, (1, idFarelo, 30), (1, idMilho, 20)),
                Fabricacao(3, idSuplemento, 4, (2, idRacao, 5), (1, idMilho, 10))
            };
            // Both documents go in one request, in this order. The second consumes 5 of the RACAO
            // the first makes at local 2 at its cost of 400/10 = 40, which is 200, plus 10 milho
            // at 5 = 50, giving 4 SUPLEMENTO worth 250.
            var ids = Posta("Fabricacoes/SalvaFabricacoes", lote).Dados<List<IdentificadorDTO>>().Select(i => i.Id).ToList();

            // Each document gets its own id, and local 2 keeps 5 RACAO worth 200.
            Assert.Equal(2, ids.Distinct().Count());
            Assert.Equal((5m, 200m), Saldo(2, idRacao));
            Assert.Equal((4m, 200m + 50m), Saldo(3, idSuplemento));
            Assert.Equal(new Dictionary<int, decimal> { [103] = 400, [101] = -300, [102] = -100 }, Saldos(Lancamento("Fabricação", ids[0])));
            // In the second entry the RACAO account 103 is credited by 200, because that item is
            // an ingredient there.
            Assert.Equal(new Dictionary<int, decimal> { [104] = 250, [103] = -200, [102] = -50 }, Saldos(Lancamento("Fabricação", ids[1])));
            Assert.Equal(2, Posta("Fabricacoes/Lista", new BasicPeriodoDTO(Dia, Dia.AddDays(1))).Dados<List<FabricacaoDTO>>().Count);
        }

        [Fact]
        public void AjusteGravaMovimentoELancamentoQueAConsultaDevolveEAExclusaoRemove()
        {
            var idItem = Item("DIESEL", 101);
            // The adjustment carries its own accounting entry: a debit to 101 and a credit to 900,
            // both of 55.
            var ajuste = new AjusteDeEstoqueDTO
            {
                Data = Dia,
                IdLocalDeArmazenagem = 1,
                IdItemDeEstoque = idItem,
                IsEntrada = true,
                Quantidade = 10,
                Valor = 55,
                Historico = "INVENTARIO",
                LancamentoContabil = new LancamentoContabilDTO
                {
                    Origem = "MovimentoDeEstoque",
                    DataReferencia = Dia,
                    Partidas = new List<LancamentoContabilDTO.PartidaDTO>
                    {
                        new LancamentoContabilDTO.PartidaDTO { IdContaContabil = 101, ValorDebito = 55 },
                        new LancamentoContabilDTO.PartidaDTO { IdContaContabil = 900, ValorCredito = 55 }
                    }
                }
            };
            Sucesso(Posta("AjustesDeEstoque/SalvaAjuste", ajuste));
            // The adjustment is stored as a single movement on the card. Its id is what the read
            // and delete endpoints take.
            var idMovimento = banco.Le(r => r.MovimentosDeEstoque.ListaMovimentos(new FichaDeEstoqueBO.Chave { IdLocalDeArmazenagem = 1, IdItemDeEstoque = idItem }).Single().Id);

            // Consulta returns the quantity, value, history and entry lines as they were sent.
            var consultado = ServidorDeTeste.Le(Servico, "AjustesDeEstoque/Ajuste/" + Sessao + "/" + idMovimento).Dados<AjusteDeEstoqueDTO>();
            Assert.Equal(idMovimento, consultado.Id);
            Assert.Equal((10m, 55m, "INVENTARIO"), (consultado.Quantidade, consultado.Valor, consultado.Historico));
            Assert.Equal(new[] { (101, 55m, 0m), (900, 0m, 55m) }, consultado.LancamentoContabil.Partidas.Select(p => (p.IdContaContabil, p.ValorDebito, p.ValorCredito)));
            Assert.Equal((10m, 55m), Saldo(1, idItem));

            // Deleting the adjustment removes the movement and its entry and brings the card back
            // to zero.
            Sucesso(Posta("AjustesDeEstoque/ExcluiAjuste", idMovimento));
            Assert.Null(ServidorDeTeste.Le(Servico, "AjustesDeEstoque/Ajuste/" + Sessao + "/" + idMovimento).Dados<AjusteDeEstoqueDTO>());
            Assert.Null(Lancamento("MovimentoDeEstoque", idMovimento));
            Assert.Equal((0m, 0m), Saldo(1, idItem));
        }
    }
}
