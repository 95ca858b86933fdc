/*
 * Turns a grain load ticket into weights, a stock entry and ledger entries. Atualiza must run
 * first: it copies the DTO, checks the item and fills PesoLiquido, both discounts and
 * PesoLiquidoFinal, which the later methods read. GeraMovimentoDeEstoque builds the stock entry,
 * and ContabilizaEntradaEmEstoque posts that movement's Valor. ContabilizaFreteAPagar posts the
 * freight on its own. Both postings go through Lancamento, which builds a two-line entry,
 * validates it and returns it.
 */
using System;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.Estoques;

namespace Domain.Graos
{
    /// <summary>
    /// Carga de grãos recebida num local de armazenagem. O peso líquido é o bruto menos a tara; os
    /// descontos de umidade e impureza vêm da tabela de classificação e dão o peso líquido final.
    /// </summary>
    public class RomaneioDeEntradaBO : BasicBO
    {
        /// <summary>
        /// TipoDeOrigem must equal this text exactly, including case, for the load to be valued at
        /// estimated cost.
        /// </summary>
        public const string Lavoura = "LAVOURA";
        public const string OrigemDoDocumento = "RomaneioDeEntrada";
        /// <summary>
        /// The load's entry and its freight entry share IdOrigem = Id, so only this origin tells
        /// them apart.
        /// </summary>
        public const string OrigemDoFrete = "FreteDeRomaneioDeEntrada";

        public string NumeroDoTicket { get; set; }
        public DateTime Data { get; set; }
        public int IdAnoAgricola { get; set; }
        public string Safra { get; set; }
        public int IdCultura { get; set; }
        public int IdItemDeEstoque { get; set; }
        public int IdLocalDeArmazenagem { get; set; }
        public int? IdLote { get; set; }
        public string TipoDeOrigem { get; set; }
        public string Placa { get; set; }
        public string NomeDoMotorista { get; set; }
        public decimal PesoBruto { get; set; }
        public decimal Tara { get; set; }
        public decimal Umidade { get; set; }
        public decimal Impureza { get; set; }
        public int? IdTabelaDeClassificacao { get; set; }
        public int? IdClassificacaoDeProduto { get; set; }
        public decimal ValorLiquidoFrete { get; set; }
        public decimal PesoLiquido { get; set; }
        public decimal DescontoDeUmidade { get; set; }
        public decimal DescontoDeImpureza { get; set; }
        public decimal PesoLiquidoFinal { get; set; }

        /// <summary>Copia a carga e calcula o peso líquido, os descontos e o peso final.</summary>
        public void Atualiza(RomaneioDeEntradaDTO dto)
        {
            // Surrounding spaces are dropped; a null ticket stays null.
            NumeroDoTicket = dto.NumeroDoTicket?.Trim();
            Data = dto.Data;
            IdAnoAgricola = dto.IdAnoAgricola;
            Safra = dto.Safra;
            IdCultura = dto.IdCultura;
            IdItemDeEstoque = dto.IdItemDeEstoque;
            IdLocalDeArmazenagem = dto.IdLocalDeArmazenagem;
            IdLote = dto.IdLote;
            TipoDeOrigem = dto.TipoDeOrigem;
            Placa = dto.Placa;
            NomeDoMotorista = dto.NomeDoMotorista;
            PesoBruto = dto.PesoBruto;
            Tara = dto.Tara;
            Umidade = dto.Umidade;
            Impureza = dto.Impureza;
            IdTabelaDeClassificacao = dto.IdTabelaDeClassificacao;
            IdClassificacaoDeProduto = dto.IdClassificacaoDeProduto;
            ValorLiquidoFrete = dto.ValorLiquidoFrete;

            // The item is checked before any weight is computed, so a missing item leaves the
            // weights from the previous update in place.
            if (Repositorio.ItensDeEstoque.Consulta(IdItemDeEstoque) == null)
                throw new InvalidOperationException("Item de estoque não encontrado!");
            // Example: a gross weight of 30000 and a tare of 12000 give 18000; a tare equal to or
            // above the gross weight is rejected.
            PesoLiquido = PesoBruto - Tara;
            if (PesoLiquido <= 0)
                throw new InvalidOperationException(string.Format("O peso líquido da carga {0} não é positivo!", NumeroDoTicket));

            // Reset on every update, so a load that loses its table also loses the discounts from
            // an earlier calculation.
            DescontoDeUmidade = DescontoDeImpureza = 0;
            if (IdTabelaDeClassificacao != null)
            {
                var tabela = Repositorio.TabelasDeClassificacaoDeGraos.ConsultaTabela(IdTabelaDeClassificacao.Value)
                    ?? throw new InvalidOperationException("Tabela de classificação não encontrada!");
                // Each discount is the table's percentage for the measured value applied to the
                // net weight, rounded to whole units with midpoints away from zero. Example: 18000
                // × 2.5 / 100 = 450, and a result of 12.5 would become 13.
                DescontoDeUmidade = Math.Round(PesoLiquido * tabela.PercentualDeDesconto("UMIDADE", Umidade) / 100, 0, MidpointRounding.AwayFromZero);
                DescontoDeImpureza = Math.Round(PesoLiquido * tabela.PercentualDeDesconto("IMPUREZA", Impureza) / 100, 0, MidpointRounding.AwayFromZero);
            }
            // Continuing the example, 18000 − 450 − 0 = 17550.
            PesoLiquidoFinal = PesoLiquido - DescontoDeUmidade - DescontoDeImpureza;
        }

        /// <summary>
        /// A entrada da carga no local: o peso final (ou o líquido, se o item não deduz descontos); a
        /// colheita própria vale o custo estimado do produto no ano e safra, as demais entram sem valor.
        /// </summary>
        public MovimentoDeEstoqueBO GeraMovimentoDeEstoque()
        {
            // The item is used without a null check, relying on the check already made in
            // Atualiza.
            var item = Repositorio.ItensDeEstoque.Consulta(IdItemDeEstoque);
            // The item's DeduzirDescontos flag chooses between the discounted weight and the plain
            // net weight.
            var quantidade = item.DeduzirDescontos ? PesoLiquidoFinal : PesoLiquido;
            var valor = 0m;
            if (TipoDeOrigem == Lavoura)
            {
                var custo = Repositorio.CustosEstimadosDeProdutosAgricolas.ConsultaCusto(IdItemDeEstoque, IdAnoAgricola, Safra);
                // A zero unit cost is treated the same as a missing one, so own-harvest loads
                // never enter at zero value.
                if (custo == null || custo.CustoUnitario == 0)
                    throw new InvalidOperationException("Custo estimado do produto não cadastrado!");
                // Example: 17550 × 0.85 = 14917.50. Math.Round here uses its default
                // midpoint-to-even rule at two places.
                valor = Math.Round(quantidade * custo.CustoUnitario, 2);
            }
            return new MovimentoDeEstoqueBO
            {
                Origem = OrigemDoDocumento,
                IdOrigem = Id,
                Data = Data.Date,
                IdLocalDeArmazenagem = IdLocalDeArmazenagem,
                IdItemDeEstoque = IdItemDeEstoque,
                IdLote = IdLote,
                IsEntrada = true,
                Quantidade = quantidade,
                Valor = valor,
                NumeroDocumento = "Ticket " + NumeroDoTicket,
                Historico = string.Format("RECEPÇÃO DA CARGA {0} ({1} Kg)", NumeroDoTicket, quantidade)
            };
        }

        /// <summary>Debita o estoque do item e credita a conta da produção agrícola pelo valor da entrada.</summary>
        public LancamentoContabilBO ContabilizaEntradaEmEstoque(MovimentoDeEstoqueBO movimento)
        {
            var item = Repositorio.ItensDeEstoque.Consulta(IdItemDeEstoque);
            var idContaDaProducao = Repositorio.ParametrosDeSistema.ValorDeParametroAsInt("ID_CONTA_CONTABIL_PRODUCAO_AGRICOLA");
            // An item without a ledger account is passed as account 0. For loads not from LAVOURA,
            // movimento.Valor is 0, so the entry carries zero amounts.
            return Lancamento(OrigemDoDocumento, "ENTRADA EM ESTOQUE DA CARGA " + NumeroDoTicket, item.IdContaContabil ?? 0, idContaDaProducao, movimento.Valor);
        }

        /// <summary>Debita as despesas com fretes e credita os fretes a pagar pelo frete líquido da carga.</summary>
        public LancamentoContabilBO ContabilizaFreteAPagar()
        {
            // All three accounts come from system parameters; nothing about the load changes them.
            return Lancamento(OrigemDoFrete, "FRETE DA CARGA " + NumeroDoTicket,
                Repositorio.ParametrosDeSistema.ValorDeParametroAsInt("ID_CONTA_CONTABIL_DESPESAS_COM_FRETES"),
                Repositorio.ParametrosDeSistema.ValorDeParametroAsInt("ID_CONTA_CONTABIL_FRETES_A_PAGAR"), ValorLiquidoFrete);
        }

        /// <summary>
        /// Debit and credit always carry the same value, so the entry balances by construction.
        /// </summary>
        private LancamentoContabilBO Lancamento(string origem, string historico, int idContaDebito, int idContaCredito, decimal valor)
        {
            var lancamento = new LancamentoContabilBO { Repositorio = Repositorio, Origem = origem, IdOrigem = Id, DataReferencia = Data.Date, Historico = historico };
            lancamento.Partidas.Add(new LancamentoContabilBO.Partida { IdContaContabil = idContaDebito, ValorDebito = valor });
            lancamento.Partidas.Add(new LancamentoContabilBO.Partida { IdContaContabil = idContaCredito, ValorCredito = valor });
            // Throws instead of returning an entry that is rejected.
            lancamento.Valida();
            return lancamento;
        }
    }
}
