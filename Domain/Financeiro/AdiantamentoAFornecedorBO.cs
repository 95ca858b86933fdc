using System;
using System.Collections.Generic;
using Domain.ContabilidadeGerencial;

namespace Domain.Financeiro
{
    /// <summary>
    /// Adiantamento a um fornecedor numa conta de adiantamento; o de um abastecimento de combustível
    /// é pago com o combustível do estoque.
    /// </summary>
    public class AdiantamentoAFornecedorBO : BasicBO
    {
        public int IdContaDeAdiantamento { get; set; }

        /// <summary>Conta contábil da conta de adiantamento.</summary>
        public int IdContaContabil { get; set; }

        /// <summary>Conta contábil do estoque do combustível entregue.</summary>
        public int IdContaContabilDoEstoque { get; set; }

        public int? IdAbastecimentoDeCombustivel { get; set; }
        public DateTime Data { get; set; }
        public decimal Valor { get; set; }
        public string Historico { get; set; }

        /// <summary>Débito na conta do adiantamento, crédito no estoque do combustível.</summary>
        public LancamentoContabilBO ContabilizaAdiantamentoEmCombustivel()
        {
            var lancamento = new LancamentoContabilBO
            {
                Repositorio = Repositorio,
                Origem = "Adiantamento",
                IdOrigem = Id,
                DataReferencia = Data,
                Historico = Historico,
                Partidas = new List<LancamentoContabilBO.Partida>
                {
                    new LancamentoContabilBO.Partida { IdContaContabil = IdContaContabil, ValorDebito = Valor },
                    new LancamentoContabilBO.Partida { IdContaContabil = IdContaContabilDoEstoque, ValorCredito = Valor }
                }
            };
            lancamento.Valida();
            return lancamento;
        }
    }
}
