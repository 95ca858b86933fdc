/*
 * Handles a material requisition from editing through stock withdrawals and returns to their
 * accounting entries. Atualiza validates the request and replaces the content. GeraBaixasDeEstoque
 * and GeraEntradasEmEstoque check quantities against this requisition's earlier movements, found
 * through the Origem constant and Id, and build new movements without saving them. The Contabiliza
 * methods then turn the valued movements into balanced entries. Every refusal throws
 * InvalidOperationException and returns no partial result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Newtonsoft.Json;

namespace Domain.Estoques
{
    /// <summary>
    /// Requisição de material: os itens pedidos, consumidos na conta contábil (e centro de custo) da
    /// requisição, as ordens de serviço a que ela serve e as manutenções de ativos fixos com a leitura
    /// do horímetro. As retiradas e devoluções são movimentos de estoque com Origem
    /// "RequisicaoDeMaterial" e IdOrigem = Id; o lançamento de cada um tem Origem "MovimentoDeEstoque"
    /// e IdOrigem = Id do movimento.
    /// </summary>
    public class RequisicaoDeMaterialBO : BasicBO
    {
        /// <summary>
        /// Tags the movements created here and is the key ListaMovimentos uses to find them again.
        /// Changing it would hide earlier movements from the quantity checks.
        /// </summary>
        public const string Origem = "RequisicaoDeMaterial";

        public DateTime DataDeEmissao { get; set; }
        public string Requisitante { get; set; }

        /// <summary>Conta contábil (e centro de custo) de consumo do material.</summary>
        public int? IdContaContabil { get; set; }
        public int? IdCentroDeCusto { get; set; }

        public List<ItemBO> Itens { get; set; } = new List<ItemBO>();
        public List<OrdemBO> Ordens { get; set; } = new List<OrdemBO>();
        public List<ManutencaoBO> ManutencoesDeAtivoFixo { get; set; } = new List<ManutencaoBO>();

        public void Atualiza(RequisicaoDeMaterialDTO dto)
        {
            // All validation runs before any field is assigned, so a rejected request leaves the
            // requisition unchanged.
            if (dto.Itens == null || dto.Itens.Count == 0)
                throw new InvalidOperationException("Informe os itens da requisição!");
            if (dto.Itens.Any(i => i.Quantidade <= 0))
                throw new InvalidOperationException("A quantidade de cada item da requisição deve ser maior que zero!");
            // Each distinct stock item is looked up once, even when several lines repeat it.
            foreach (var idItem in dto.Itens.Select(i => i.IdItemDeEstoque).Distinct())
                if (Repositorio.ItensDeEstoque.Consulta(idItem) == null)
                    throw new InvalidOperationException(string.Format("Item de estoque {0} não encontrado!", idItem));
            var idsOrdens = (dto.IdsOrdensDeServico ?? new List<int>()).Distinct().ToList();
            foreach (var idOrdem in idsOrdens)
                if (Repositorio.OrdensDeServicos.ConsultaOrdem(idOrdem) == null)
                    throw new InvalidOperationException(string.Format("Ordem de serviço {0} não encontrada!", idOrdem));

            DataDeEmissao = dto.DataDeEmissao;
            Requisitante = dto.Requisitante?.Trim();
            IdContaContabil = dto.IdContaContabil;
            IdCentroDeCusto = dto.IdCentroDeCusto;
            Itens = dto.Itens.Select(i => new ItemBO { Id = i.Id, IdItemDeEstoque = i.IdItemDeEstoque, Quantidade = i.Quantidade }).ToList();
            // Keeps existing links for ids still requested and creates new ones for the rest. For
            // example, current orders [5, 7] and request ids [7, 9, 7] give [7, 9]: the OrdemBO of
            // 7 is reused and 5 is dropped.
            Ordens = idsOrdens.Select(id => Ordens.FirstOrDefault(o => o.IdOrdemDeServico == id) ?? new OrdemBO { IdOrdemDeServico = id }).ToList();
            // Each link needs the repository for its OrdemDeServico property to query, and new
            // links are created without one.
            Ordens.ForEach(o => o.Repositorio = Repositorio);
            ManutencoesDeAtivoFixo = (dto.ManutencoesDeAtivoFixo ?? new List<RequisicaoDeMaterialDTO.ManutencaoDTO>())
                .Select(m => new ManutencaoBO { Id = m.Id, IdItemDeImobilizado = m.IdItemDeImobilizado, LeituraHorimetro = m.LeituraHorimetro }).ToList();
        }

        /// <summary>
        /// As saídas dos itens retirados, sem valor: SaldosDeEstoque.Valida as valoriza pelo custo
        /// médio. Recusa o item que não está na requisição e a retirada além do que falta retirar.
        /// </summary>
        public List<MovimentoDeEstoqueBO> GeraBaixasDeEstoque(RetiradaDeMaterialDTO dto)
        {
            var anteriores = Repositorio.MovimentosDeEstoque.ListaMovimentos(Origem, Id).ToList();
            foreach (var item in Agrupa(dto.Itens))
            {
                // Sums every line with the item, since the same item may appear on more than one
                // line. A sum of zero means the item was not requested.
                var requisitado = Itens.Where(i => i.IdItemDeEstoque == item.Key).Sum(i => i.Quantidade);
                if (requisitado == 0)
                    throw new InvalidOperationException(string.Format("O item {0} não está na requisição {1}!", item.Key, Id));
                // Net quantity already withdrawn: exits add and returns subtract. Example:
                // requested 10, an earlier exit of 6 and a return of 2 give 4. A new withdrawal of
                // 7 makes 11 and is refused, reporting 6 left.
                var retirado = anteriores.Where(m => m.IdItemDeEstoque == item.Key).Sum(m => m.IsEntrada ? -m.Quantidade : m.Quantidade);
                if (retirado + item.Sum(i => i.Quantidade) > requisitado)
                    throw new InvalidOperationException(string.Format("A retirada do item {0} excede o que falta retirar da requisição {1} ({2})!", item.Key, Id, requisitado - retirado));
            }
            // Creates one exit per request line, not per item, all with value 0. Contabiliza skips
            // zero values, so these exits must be valued before ContabilizaBaixasDeEstoque can
            // produce any entry.
            return dto.Itens.Select(i => Movimento(dto.Data, dto.IdLocalDeArmazenagem, i, false, 0, "Retirada de material da requisição " + Id)).ToList();
        }

        /// <summary>
        /// As entradas dos itens devolvidos, valorizadas pelo custo médio das retiradas anteriores
        /// do item na requisição. Recusa devolver mais do que foi retirado.
        /// </summary>
        public List<MovimentoDeEstoqueBO> GeraEntradasEmEstoque(DevolucaoDeMaterialDTO dto)
        {
            var anteriores = Repositorio.MovimentosDeEstoque.ListaMovimentos(Origem, Id).ToList();
            var custos = new Dictionary<int, decimal>();
            foreach (var item in Agrupa(dto.Itens))
            {
                // Only exits dated on or before the return count toward what may be returned and
                // toward the cost. Every earlier return counts against it, whatever its date.
                var retiradas = anteriores.Where(m => m.IdItemDeEstoque == item.Key && !m.IsEntrada && m.Data <= dto.Data).ToList();
                var devolvido = anteriores.Where(m => m.IdItemDeEstoque == item.Key && m.IsEntrada).Sum(m => m.Quantidade);
                if (devolvido + item.Sum(i => i.Quantidade) > retiradas.Sum(m => m.Quantidade))
                    throw new InvalidOperationException(string.Format("A devolução do item {0} excede o que foi retirado pela requisição {1} ({2})!", item.Key, Id, retiradas.Sum(m => m.Quantidade) - devolvido));
                // Average cost of those exits: 4 units worth 40.00 and 6 worth 66.00 give 106.00 /
                // 10 = 10.60. This requisition's returns carry positive quantities, so a return
                // with no prior exit has already failed the check above, and the divisor here is
                // positive.
                custos[item.Key] = retiradas.Sum(m => m.Valor) / retiradas.Sum(m => m.Quantidade);
            }
            // Each line is valued on its own and rounded to cents, with midpoints going to even.
            // For example, 3 units at 10.60 give 31.80.
            return dto.Itens.Select(i => Movimento(dto.Data, dto.IdLocalDeArmazenagem, i, true, Math.Round(i.Quantidade * custos[i.IdItemDeEstoque], 2), "Devolução de material da requisição " + Id)).ToList();
        }

        /// <summary>Por retirada: débito na conta de consumo da requisição, crédito na conta de estoque do item.</summary>
        public List<LancamentoContabilBO> ContabilizaBaixasDeEstoque(RetiradaDeMaterialDTO dto, List<MovimentoDeEstoqueBO> movimentos)
        {
            return Contabiliza(movimentos, false);
        }

        /// <summary>Por devolução: débito na conta de estoque do item, crédito na conta de consumo da requisição.</summary>
        public List<LancamentoContabilBO> ContabilizaEntradasEmEstoque(DevolucaoDeMaterialDTO dto, List<MovimentoDeEstoqueBO> movimentos)
        {
            return Contabiliza(movimentos, true);
        }

        private static IEnumerable<IGrouping<int, ItemDeMaterialDTO>> Agrupa(List<ItemDeMaterialDTO> itens)
        {
            // Rejects an empty list or a non-positive quantity, then groups the lines by stock
            // item so callers check per-item totals.
            if (itens == null || itens.Count == 0)
                throw new InvalidOperationException("Informe os itens!");
            if (itens.Any(i => i.Quantidade <= 0))
                throw new InvalidOperationException("A quantidade de cada item deve ser maior que zero!");
            return itens.GroupBy(i => i.IdItemDeEstoque);
        }

        /// <summary>
        /// Tags the movement with this requisition's Origem and Id, which the quantity checks later
        /// look up. The lot comes from the request line.
        /// </summary>
        private MovimentoDeEstoqueBO Movimento(DateTime data, int idLocal, ItemDeMaterialDTO item, bool isEntrada, decimal valor, string historico)
        {
            return new MovimentoDeEstoqueBO
            {
                Repositorio = Repositorio,
                Origem = Origem,
                IdOrigem = Id,
                Data = data,
                IdLocalDeArmazenagem = idLocal,
                IdItemDeEstoque = item.IdItemDeEstoque,
                IdLote = item.IdLote,
                IsEntrada = isEntrada,
                Quantidade = item.Quantidade,
                Valor = valor,
                Historico = historico
            };
        }

        /// <summary>Um lançamento por movimento de valor diferente de zero, validado.</summary>
        private List<LancamentoContabilBO> Contabiliza(List<MovimentoDeEstoqueBO> movimentos, bool isDevolucao)
        {
            var lancamentos = new List<LancamentoContabilBO>();
            foreach (var movimento in movimentos.Where(m => m.Valor != 0))
            {
                // Checked only for movements that have a value, so a requisition without a
                // consumption account can still produce zero-valued movements. The first failure
                // discards every entry built so far.
                var contaDeConsumo = IdContaContabil ?? throw new InvalidOperationException(string.Format("A requisição {0} não tem conta contábil de consumo!", Id));
                var item = Repositorio.ItensDeEstoque.Consulta(movimento.IdItemDeEstoque);
                // The stock account comes from the item. A missing item, or one without an
                // account, is refused; the message names the item, or gives its id when there is
                // no item.
                var contaDeEstoque = item?.IdContaContabil ?? throw new InvalidOperationException(string.Format("O item de estoque {0} não tem conta contábil!", item?.Nome ?? movimento.IdItemDeEstoque.ToString()));
                // The entry's source is the movement's Id as it stands at this call. Example: a
                // withdrawal of 250.00 debits the consumption account with the requisition's cost
                // center and credits the item's stock account. A return swaps the sides and moves
                // the cost center to the credit line.
                var lancamento = new LancamentoContabilBO
                {
                    Repositorio = Repositorio,
                    Origem = "MovimentoDeEstoque",
                    IdOrigem = movimento.Id,
                    DataReferencia = movimento.Data,
                    Historico = movimento.Historico,
                    Partidas = new List<LancamentoContabilBO.Partida>
                    {
                        new LancamentoContabilBO.Partida { IdContaContabil = isDevolucao ? contaDeEstoque : contaDeConsumo, IdCentroDeCusto = isDevolucao ? null : IdCentroDeCusto, ValorDebito = movimento.Valor },
                        new LancamentoContabilBO.Partida { IdContaContabil = isDevolucao ? contaDeConsumo : contaDeEstoque, IdCentroDeCusto = isDevolucao ? IdCentroDeCusto : null, ValorCredito = movimento.Valor }
                    }
                };
                // The lines balance by construction, so this mainly applies the closed-year check
                // to the movement's date.
                lancamento.Valida();
                lancamentos.Add(lancamento);
            }
            return lancamentos;
        }

        public class ItemBO
        {
            public int Id { get; set; }
            public int IdItemDeEstoque { get; set; }
            public decimal Quantidade { get; set; }
        }

        /// <summary>Ligação da requisição com uma ordem de serviço.</summary>
        public class OrdemBO : BasicBO
        {
            public int IdOrdemDeServico { get; set; }

            /// <summary>
            /// Only the id is stored. This property queries the repository on every read and needs
            /// Repositorio set, as Atualiza does.
            /// </summary>
            [JsonIgnore]
            public OrdemDeServicoBO OrdemDeServico
            {
                get { return Repositorio.OrdensDeServicos.ConsultaOrdem(IdOrdemDeServico); }
            }
        }

        /// <summary>
        /// Hour-meter reading for each fixed asset serviced; Atualiza replaces the whole list.
        /// </summary>
        public class ManutencaoBO
        {
            public int Id { get; set; }
            public int? IdItemDeImobilizado { get; set; }
            public decimal LeituraHorimetro { get; set; }
        }
    }
}
