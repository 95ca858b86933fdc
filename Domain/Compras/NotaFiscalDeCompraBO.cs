/*
 * Models a supplier invoice and derives everything that follows from it. Atualiza copies an
 * incoming request into the note, reusing item ids by position and caching each item's stock item,
 * and Valida then checks the result. From the same items the note builds stock movements,
 * purchase-order deliveries, accounting entries and retention payables, reading accounts, units
 * and orders through Repositorio. Most builders return new objects for the caller to persist;
 * AtualizaContasAPagarDeImpostosRetidos is the exception and deletes and saves payables itself.
 * Stock movements and the fallback debit carry each item's ValorFinalLiquido, and quantities use
 * its QuantidadeLiquida converted by the ratio of unit Multiplo values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Constants.Constants;
using Constants.VO;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.Estoques;
using Domain.Financeiro;
using Newtonsoft.Json;

namespace Domain.Compras
{
    /// <summary>
    /// Nota fiscal de fornecedor (entrada): itens com tributos e partidas de débito, retenções.
    /// Guardada inteira, com os itens.
    /// </summary>
    public class NotaFiscalDeCompraBO : BasicBO
    {
        public int IdEmpresa { get; set; }
        public int? IdInscricaoEstadual { get; set; }
        public int? IdUnidadeDeNegocio { get; set; }
        public int IdFornecedor { get; set; }
        public int? IdPesagem { get; set; }
        public int IdAnoAgricola { get; set; }
        public int IdTipoDeEntrada { get; set; }
        public DateTime DataDeEmissao { get; set; }
        /// <summary>
        /// DataDeEntrada, taken as a date only, dates the stock movements and the accounting
        /// entries. Valida rejects it when it falls before DataDeEmissao's date.
        /// </summary>
        public DateTime DataDeEntrada { get; set; }
        public DateTime? DataDeVencimento { get; set; }
        /// <summary>
        /// The number and series are joined as number/series in the history text of movements,
        /// entries and payables.
        /// </summary>
        public int NumeroNotaFiscal { get; set; }
        public string SerieNotaFiscal { get; set; }
        /// <summary>
        /// Atualiza stores a blank access key as null, never as empty text.
        /// </summary>
        public string ChaveDeAcesso { get; set; }
        public string NaturezaDaOperacao { get; set; }
        public string SiglaDoEstadoDeOrigem { get; set; }
        public string SiglaDoEstadoDeDestino { get; set; }
        public string TipoDeOperacao { get; set; }
        public string CodigoDocumentoFiscalIcms { get; set; }
        public decimal ValorTotalDosProdutos { get; set; }
        public decimal ValorDoDesconto { get; set; }
        /// <summary>
        /// A ValorLiquido of zero is enough on its own to make
        /// IsDeveGerarDispensaAutomaticaDeContasAPagar true.
        /// </summary>
        public decimal ValorLiquido { get; set; }

        /// <summary>Nota que acoberta este cupom fiscal.</summary>
        public int? IdNotaMae { get; set; }
        public int? IdNotaDeDebito { get; set; }

        /// <summary>Situação de aprovação de uma compra feita sem ordem; null quando não se aplica.</summary>
        public string SituacaoDeCompraSemOrdem { get; set; }

        /// <summary>
        /// Item order matters. Atualiza reuses stored item ids by position, so the i-th incoming
        /// item takes the i-th previous item's id.
        /// </summary>
        public List<Item> Itens { get; set; } = new List<Item>();
        /// <summary>
        /// Atualiza replaces this wholesale, after first saving its old total in
        /// ValorTotalDasRetencoesPersistidas.
        /// </summary>
        public RetencoesBO Retencoes { get; set; } = new RetencoesBO();

        /// <summary>Total das retenções como estavam gravadas antes desta alteração.</summary>
        public decimal ValorTotalDasRetencoesPersistidas { get; set; }

        /// <summary>
        /// NovoLancamento and AtualizaContasAPagarDeImpostosRetidos find existing records by these
        /// strings. Changing them stops matching records written under the old value.
        /// </summary>
        public const string Origem = "NotaFiscalDeFornecedor";
        public const string OrigemDasRetencoes = "RetencaoDeNotaFiscalDeFornecedor";

        /// <summary>
        /// Recomputed from IdTipoDeEntrada on every read and left out of JSON, so only the id is
        /// stored.
        /// </summary>
        [JsonIgnore]
        public TipoDeEntradaVO TipoDeEntrada => TipoDeEntradaVO.Tipo(IdTipoDeEntrada);

        /// <summary>
        /// Queried from the repository on every access, never cached, and left out of JSON.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<IntegracaoDeNotaFiscalDeFornecedorBO> Integracoes => Repositorio.IntegracoesDeNotasFiscaisDeFornecedores.ListaIntegracoesDaNota(Id);

        /// <summary>Remessas, transferências, acobertamentos de cupons e notas sem valor não geram título a pagar.</summary>
        [JsonIgnore]
        public bool IsDeveGerarDispensaAutomaticaDeContasAPagar =>
            TipoDeEntrada == TipoDeEntradaVO.RemessaOuTransferencia || TipoDeEntrada == TipoDeEntradaVO.AcobertamentoDeCF || ValorLiquido == 0;

        /// <summary>A nota atende uma ordem de serviços recorrentes.</summary>
        [JsonIgnore]
        public bool IsServicoRecorrente => Ordens().Any(o => o.TipoDeOrdem == TiposDeOrdensDeCompras.ServicosRecorrentes);

        /// <summary>
        /// Collects the distinct purchase-order ids referenced by the items and loads those orders.
        /// When no item is linked, it returns an empty list without querying, which makes
        /// IsServicoRecorrente false. Every call, including each read of IsServicoRecorrente,
        /// queries the repository again.
        /// </summary>
        private List<OrdemDeCompraBO> Ordens()
        {
            var ids = Itens.Where(i => i.IdOrdemDeCompra != null).Select(i => i.IdOrdemDeCompra.Value).Distinct().ToList();
            return ids.Any() ? Repositorio.OrdensDeCompras.ListaOrdens(ids) : new List<OrdemDeCompraBO>();
        }

        /// <summary>Copia a nota recebida; os itens ficam na ordem e na quantidade em que vieram.</summary>
        public void Atualiza(NotaFiscalDeEntradaIntegracaoRequestDTO dto)
        {
            // Must run before Retencoes is replaced at the end of this method, so that it captures
            // the total of the retentions the note held before this update.
            ValorTotalDasRetencoesPersistidas = Retencoes.ValorTotal;
            IdEmpresa = dto.IdEmpresa;
            IdInscricaoEstadual = dto.IdInscricaoEstadual;
            IdUnidadeDeNegocio = dto.IdUnidadeDeNegocio;
            IdFornecedor = dto.IdFornecedor;
            IdPesagem = dto.IdPesagem;
            IdAnoAgricola = dto.IdAnoAgricola;
            IdTipoDeEntrada = dto.IdTipoDeEntrada;
            DataDeEmissao = dto.DataDeEmissao;
            DataDeEntrada = dto.DataDeEntrada;
            DataDeVencimento = dto.DataDeVencimento;
            NumeroNotaFiscal = dto.NumeroNotaFiscal;
            // The series is trimmed, but a null series stays null.
            SerieNotaFiscal = dto.SerieNotaFiscal?.Trim();
            ChaveDeAcesso = string.IsNullOrWhiteSpace(dto.ChaveDeAcesso) ? null : dto.ChaveDeAcesso.Trim();
            NaturezaDaOperacao = dto.NaturezaDaOperacao;
            SiglaDoEstadoDeOrigem = dto.SiglaDoEstadoDeOrigem;
            SiglaDoEstadoDeDestino = dto.SiglaDoEstadoDeDestino;
            TipoDeOperacao = dto.TipoDeOperacao;
            CodigoDocumentoFiscalIcms = dto.CodigoDocumentoFiscalIcms;
            ValorTotalDosProdutos = dto.ValorTotalDosProdutos;
            ValorDoDesconto = dto.ValorDoDesconto;
            ValorLiquido = dto.ValorLiquido;

            // The previous items are kept only so their ids can be reused. With 3 stored items
            // (ids 10, 11 and 12) and 2 incoming, the new items get 10 and 11, and 12 leaves the
            // list. With 4 incoming, the fourth gets 0, marking it as new.
            var anteriores = Itens;
            Itens = new List<Item>();
            for (var i = 0; i < dto.Itens.Count; i++)
            {
                var itemDTO = dto.Itens[i];
                // ProdutoOuServico is read without a null check, so every incoming item must carry
                // it.
                var produto = itemDTO.ProdutoOuServico;
                // The purchase order id is resolved from the order item through the repository and
                // stays null when that lookup finds nothing. Absent taxes stay null, and debits
                // without an account get account 0.
                var item = new Item
                {
                    Id = i < anteriores.Count ? anteriores[i].Id : 0,
                    IdItem = produto.IdItemDeEstoque,
                    Especificacoes = produto.Discriminacao,
                    Destino = itemDTO.Destino,
                    IdLocalDeArmazenagem = itemDTO.IdLocalDeArmazenagem,
                    IdUnidade = produto.IdUnidade,
                    IdLote = produto.IdLote,
                    IdLaudoDeQualidade = produto.IdLaudoDeQualidade,
                    Quantidade = produto.Quantidade,
                    QuantidadeDescontos = produto.QuantidadeDescontos,
                    QuantidadeLiquida = produto.QuantidadeLiquida,
                    Valor = produto.Valor,
                    ValorDesconto = produto.ValorDesconto,
                    ValorFrete = produto.ValorFrete,
                    ValorSeguro = produto.ValorSeguro,
                    ValorOutrasDespesas = produto.ValorOutrasDespesas,
                    ValorLiquido = produto.ValorLiquido,
                    ValorRateioFrete = produto.ValorRateioFrete,
                    ValorFinalLiquido = produto.ValorFinalLiquido,
                    CodigoDoProdutoDoFornecedor = produto.CodigoDoProdutoDoFornecedor,
                    IdItemDeImobilizado = itemDTO.ManutencaoDeImobilizado?.IdItemDeImobilizado,
                    LeituraHorimetro = itemDTO.ManutencaoDeImobilizado?.LeituraHorimetro,
                    Especialidade = itemDTO.ManutencaoDeImobilizado?.Especialidade,
                    IdItemDeOrdemDeCompra = itemDTO.OrdemDeCompra?.IdItemDaOrdem,
                    IdOrdemDeCompra = itemDTO.OrdemDeCompra == null ? null : Repositorio.OrdensDeCompras.ConsultaOrdemPeloIdDoItem(itemDTO.OrdemDeCompra.IdItemDaOrdem)?.Id,
                    Icms = Tributo.De(itemDTO.Icms),
                    IcmsSt = Tributo.De(itemDTO.IcmsSt),
                    Pis = Tributo.De(itemDTO.Pis),
                    PisSt = Tributo.De(itemDTO.PisSt),
                    Cofins = Tributo.De(itemDTO.Cofins),
                    CofinsSt = Tributo.De(itemDTO.CofinsSt),
                    Ipi = Tributo.De(itemDTO.Ipi),
                    Debitos = (itemDTO.Debitos ?? new List<NotaFiscalDeEntradaIntegracaoRequestDTO.PartidaContabilDTO>())
                        .Select(d => new Partida { IdContaContabil = d.IdContaContabil ?? 0, IdCentroDeCustos = d.IdCentroDeCustos, IdUnidadeDeNegocio = d.IdUnidadeDeNegocio, IdClienteFornecedor = d.IdClienteFornecedor, IdImovelRural = d.IdImovelRural, Valor = d.Valor })
                        .ToList()
                };
                // Only items linked to a stock item load it here. The loaded object stays on the
                // item for GeraMovimentos and ContabilizaNota to use.
                if (item.IdItem != null)
                {
                    // O item de estoque sem GTIN recebe o da nota (e é gravado por quem salva a nota).
                    item.ItemDeEstoque = Repositorio.ItensDeEstoque.Consulta(item.IdItem.Value);
                    var gtin = produto.GTINDoProduto;
                    // The case-insensitive comparison keeps the SEM GTIN marker from being written
                    // as a code, and a stock item that already has a GTIN is never overwritten.
                    // IsChanged flags the item for saving.
                    if (item.ItemDeEstoque != null && string.IsNullOrWhiteSpace(item.ItemDeEstoque.GTIN) && !string.IsNullOrWhiteSpace(gtin) && gtin.ToUpper() != "SEM GTIN")
                    {
                        item.ItemDeEstoque.GTIN = gtin.Trim();
                        item.ItemDeEstoque.IsChanged = true;
                    }
                }
                Itens.Add(item);
            }

            // A null retention list in the request leaves the note with no retentions.
            Retencoes = new RetencoesBO();
            Retencoes.AddRange((dto.Retencoes ?? new List<NotaFiscalDeEntradaIntegracaoRequestDTO.RetencaoDTO>())
                .Select(r => new Retencao { NomeDoImposto = r.NomeDoImposto, ValorDaBaseDeCalculo = r.ValorDaBaseDeCalculo, Percentagem = r.Percentagem, ValorDaRetencao = r.ValorDaRetencao }));
        }

        /// <summary>Recusa a nota sem itens, a de entrada anterior à emissão e o item cujos débitos não somam o seu valor final.</summary>
        public void Valida()
        {
            if (!Itens.Any())
                throw new InvalidOperationException("A nota fiscal deve conter ao menos um item!");
            // Only dates are compared, so an entry on the same day as the emission passes whatever
            // the times are.
            if (DataDeEntrada.Date < DataDeEmissao.Date)
                throw new InvalidOperationException("A data de entrada não pode ser anterior à data de emissão!");
            // Items without debits are not checked. For the rest, the sum must equal
            // ValorFinalLiquido exactly: with a final value of 100.00, debits of 60.00 and 40.01
            // throw, while 60.00 and 40.00 pass.
            foreach (var item in Itens.Where(i => i.Debitos.Any()))
                if (item.Debitos.Sum(d => d.Valor) != item.ValorFinalLiquido)
                    throw new InvalidOperationException("Os débitos do item " + item.Especificacoes + " não somam o seu valor final líquido!");
        }

        /// <summary>Liga à nota os cupons fiscais que ela acoberta.</summary>
        public List<NotaFiscalDeCompraBO> AcobertaCuponsFiscais(NotaFiscalDeEntradaIntegracaoRequestDTO dto)
        {
            // A null or empty id list returns an empty list without querying.
            if (dto.IdsCuponsFiscaisAcobertados == null || !dto.IdsCuponsFiscaisAcobertados.Any())
                return new List<NotaFiscalDeCompraBO>();
            var cupons = Repositorio.NotasFiscaisDeCompra.ListaNotas(dto.IdsCuponsFiscaisAcobertados);
            // The coupons are changed in memory only and returned for the caller to save. Id must
            // already be set, or they point to mother note 0.
            cupons.ForEach(c => c.IdNotaMae = Id);
            return cupons;
        }

        /// <summary>Entrada no estoque dos itens com item de estoque e local, na unidade do item de estoque.</summary>
        public List<MovimentoDeEstoqueBO> GeraMovimentosDeEstoque(int idUsuario)
        {
            return GeraMovimentos(idUsuario, true, "Entrada da NF " + NumeroNotaFiscal + "/" + SerieNotaFiscal);
        }

        /// <summary>
        /// Produces the same entries as GeraMovimentosDeEstoque, with the same Origem; only the
        /// history text differs.
        /// </summary>
        public List<MovimentoDeEstoqueBO> GeraMovimentosDeDevolucaoParaEstoque(int idUsuario)
        {
            return GeraMovimentos(idUsuario, true, "Devolução de venda, NF " + NumeroNotaFiscal + "/" + SerieNotaFiscal);
        }

        /// <summary>Saída imediata dos itens que passam pelo estoque com outro destino (consumo, manutenção, imobilizado).</summary>
        public List<MovimentoDeEstoqueBO> GeraSaidasDeEstoque()
        {
            // Passes user 0. GeraMovimentos fills the {0} placeholder in the history with each
            // item's Destino.
            return GeraMovimentos(0, false, "Saída para {0}, NF " + NumeroNotaFiscal + "/" + SerieNotaFiscal);
        }

        /// <summary>
        /// Builds one movement per qualifying item, in the order of Itens.
        /// </summary>
        private List<MovimentoDeEstoqueBO> GeraMovimentos(int idUsuario, bool isEntrada, string historico)
        {
            var movimentos = new List<MovimentoDeEstoqueBO>();
            // An item needs both a stock item and a location. Entries take every destination, but
            // exits take only items whose Destino is not Estoque. So when both methods run, an
            // item bought for another destination goes into stock and straight back out.
            foreach (var item in Itens.Where(i => i.IdItem != null && i.IdLocalDeArmazenagem != null && (isEntrada || i.Destino != DestinosDeCompras.Estoque)))
            {
                // Uses the stock item cached by Atualiza when there is one; otherwise loads it.
                var itemDeEstoque = item.ItemDeEstoque ?? Repositorio.ItensDeEstoque.Consulta(item.IdItem.Value);
                var unidadeDaNota = item.IdUnidade == null ? null : Repositorio.UnidadesDeMedida.ConsultaUnidade(item.IdUnidade.Value);
                // When the stock item has no unit, the note's unit is used on both sides, giving a
                // factor of 1.
                var unidadeDoEstoque = itemDeEstoque?.Unidade ?? unidadeDaNota;
                // Converts note units to stock units. A note unit with Multiplo 12 against a stock
                // unit with Multiplo 1 gives a factor of 12, so 5 note units become 60 in stock,
                // rounded to 4 decimals. If either unit is missing, the factor is 1.
                var multiplo = unidadeDaNota == null || unidadeDoEstoque == null ? 1 : unidadeDaNota.Multiplo / unidadeDoEstoque.Multiplo;
                // Valor is the item's whole ValorFinalLiquido, with no unit conversion.
                // NumeroDeVolumes keeps the quantity in note units, and Multiplo records the
                // factor that was applied.
                movimentos.Add(new MovimentoDeEstoqueBO
                {
                    Origem = Origem,
                    IdOrigem = Id,
                    Data = DataDeEntrada.Date,
                    IdLocalDeArmazenagem = item.IdLocalDeArmazenagem.Value,
                    IdItemDeEstoque = item.IdItem.Value,
                    IdLote = item.IdLote,
                    IsEntrada = isEntrada,
                    Quantidade = decimal.Round(item.QuantidadeLiquida * multiplo, 4),
                    Valor = item.ValorFinalLiquido,
                    Historico = string.Format(historico, item.Destino),
                    IdUsuario = idUsuario,
                    DataEHora = DateTime.Now,
                    NumeroDocumento = NumeroNotaFiscal.ToString(),
                    NumeroDeVolumes = item.QuantidadeLiquida,
                    Multiplo = multiplo,
                    IdUnidadeDeVolume = item.IdUnidade ?? 0,
                    IdUnidadeDeMedida = unidadeDoEstoque?.Id ?? 0
                });
            }
            return movimentos;
        }

        /// <summary>
        /// Lançamento da nota: os débitos dos itens (o item de estoque sem débitos, na conta do item)
        /// contra a conta de fornecedores (parâmetro CONTA_CONTABIL_FORNECEDORES); null quando nada há a debitar.
        /// </summary>
        public LancamentoContabilBO ContabilizaNota(int idUsuario)
        {
            var partidas = new List<LancamentoContabilBO.Partida>();
            // An item with its own debits contributes those debits. Otherwise, only an item
            // destined to Estoque whose cached stock item has an account adds one debit of
            // ValorFinalLiquido; any other item adds nothing. ItemDeEstoque is read only as
            // cached, with no repository fallback, so this debit appears only when Atualiza has
            // loaded it.
            foreach (var item in Itens)
            {
                if (item.Debitos.Any())
                    partidas.AddRange(item.Debitos.Select(d => new LancamentoContabilBO.Partida { IdContaContabil = d.IdContaContabil, IdCentroDeCusto = d.IdCentroDeCustos, IdUnidadeDeNegocio = d.IdUnidadeDeNegocio, IdClienteFornecedor = d.IdClienteFornecedor, IdImovelRural = d.IdImovelRural, ValorDebito = d.Valor }));
                else if (item.Destino == DestinosDeCompras.Estoque && item.ItemDeEstoque?.IdContaContabil != null)
                    partidas.Add(new LancamentoContabilBO.Partida { IdContaContabil = item.ItemDeEstoque.IdContaContabil.Value, ValorDebito = item.ValorFinalLiquido });
            }
            // Because this returns null before the parameter lookup, a note with nothing to debit
            // never needs CONTA_CONTABIL_FORNECEDORES.
            if (!partidas.Any())
                return null;
            var contaDeFornecedores = Repositorio.ContasContabeis.ConsultaContaParametrizada("CONTA_CONTABIL_FORNECEDORES")
                ?? throw new InvalidOperationException("Conta contábil de fornecedores não parametrizada (CONTA_CONTABIL_FORNECEDORES)!");
            // The single credit to suppliers equals all the debits. For example, item A with
            // debits of 70 and 30 plus item B with a stock-account debit of 50 give a credit of
            // 150.
            partidas.Add(new LancamentoContabilBO.Partida { IdContaContabil = contaDeFornecedores.Id, IdClienteFornecedor = IdFornecedor, ValorCredito = partidas.Sum(p => p.ValorDebito) });
            // Reuses the id of an entry already stored for this origin and note, so accounting the
            // note again targets the same entry.
            var lancamento = NovoLancamento(Origem);
            // If the supplier is not found, the history ends after the dash, because concatenating
            // null adds nothing.
            lancamento.Historico = "NF " + NumeroNotaFiscal + "/" + SerieNotaFiscal + " - " + Repositorio.ClientesFornecedores.Consulta(IdFornecedor)?.Nome;
            lancamento.Partidas = partidas;
            lancamento.Valida();
            return lancamento;
        }

        /// <summary>Volta ao estoque (conta de cada item) do custo das vendas devolvidas (parâmetro CONTA_CONTABIL_CUSTO_DAS_VENDAS).</summary>
        public LancamentoContabilBO ContabilizaDevolucaoParaEstoque(List<MovimentoDeEstoqueBO> movimentos)
        {
            // The parameter is looked up first, so a missing parameter throws even when movimentos
            // is empty.
            var contaDeCusto = Repositorio.ContasContabeis.ConsultaContaParametrizada("CONTA_CONTABIL_CUSTO_DAS_VENDAS")
                ?? throw new InvalidOperationException("Conta contábil do custo das vendas não parametrizada (CONTA_CONTABIL_CUSTO_DAS_VENDAS)!");
            // The origin is NotaFiscalDeFornecedorEstoque, which differs from the note's own
            // origin. This entry and ContabilizaNota's entry are therefore found and reused
            // separately.
            var lancamento = NovoLancamento(Origem + "Estoque");
            lancamento.Historico = "Devolução ao estoque, NF " + NumeroNotaFiscal + "/" + SerieNotaFiscal;
            foreach (var movimento in movimentos)
            {
                // Each movement debits its stock item's account with the movement's Valor. An item
                // without an account aborts the whole entry.
                var conta = Repositorio.ItensDeEstoque.Consulta(movimento.IdItemDeEstoque)?.IdContaContabil
                    ?? throw new InvalidOperationException("O item de estoque " + movimento.IdItemDeEstoque + " não tem conta contábil!");
                lancamento.Partidas.Add(new LancamentoContabilBO.Partida { IdContaContabil = conta, ValorDebito = movimento.Valor });
            }
            // The credit to the cost-of-sales account balances the sum of the debits.
            lancamento.Partidas.Add(new LancamentoContabilBO.Partida { IdContaContabil = contaDeCusto.Id, ValorCredito = movimentos.Sum(m => m.Valor) });
            return lancamento;
        }

        /// <summary>O lançamento da nota (o mesmo de antes, quando a nota é alterada).</summary>
        private LancamentoContabilBO NovoLancamento(string origem)
        {
            // Id 0 marks the entry as new when none exists yet for this origin and note.
            return new LancamentoContabilBO
            {
                Id = Repositorio.LancamentosContabeis.Consulta(origem, Id)?.Id ?? 0,
                Repositorio = Repositorio,
                Origem = origem,
                IdOrigem = Id,
                DataReferencia = DataDeEntrada.Date,
                IdEmpresa = IdEmpresa,
                NumeroDocumento = NumeroNotaFiscal.ToString()
            };
        }

        /// <summary>
        /// Refaz os títulos a pagar das retenções ainda não pagos: um por retenção, ao fornecedor do
        /// parâmetro FORNECEDOR_TRIBUTOS_RETIDOS, vencendo no dia 20 do mês seguinte à emissão.
        /// </summary>
        public void AtualizaContasAPagarDeImpostosRetidos()
        {
            // Loads every retention payable of this note, paid or not.
            var contas = Repositorio.ContasAPagar.ListaContas(OrigemDasRetencoes, Id);
            // Unpaid payables are deleted before the early return below, so a removed retention
            // loses its payable even when the note now has no retentions. Paid payables are always
            // kept.
            foreach (var conta in contas.Where(c => c.ValorPago == 0))
                Repositorio.ContasAPagar.Exclui(conta.Id);
            if (!Retencoes.Any())
                return;
            // idOrgao comes from FORNECEDOR_TRIBUTOS_RETIDOS and must match an existing client or
            // supplier.
            var idOrgao = Repositorio.ParametrosDeSistema.ValorDeParametroAsInt("FORNECEDOR_TRIBUTOS_RETIDOS");
            if (Repositorio.ClientesFornecedores.Consulta(idOrgao) == null)
                throw new InvalidOperationException("Fornecedor dos tributos retidos não parametrizado (FORNECEDOR_TRIBUTOS_RETIDOS)!");
            // Takes day 20 of the emission month and moves it one month ahead. Any emission day in
            // a December therefore falls due on January 20 of the following year.
            var vencimento = new DateTime(DataDeEmissao.Year, DataDeEmissao.Month, 20).AddMonths(1);
            // A retention whose tax already has a paid payable is not recreated; the match is a
            // paid history that starts with the tax name followed by a space. With IRRF paid and
            // PIS unpaid, only a PIS payable is saved. Each payable is saved immediately.
            foreach (var retencao in Retencoes.Where(r => !contas.Any(c => c.ValorPago > 0 && c.Historico.StartsWith(r.NomeDoImposto + " "))))
                Repositorio.ContasAPagar.Salva(new ContaAPagarBO
                {
                    IdEmpresa = IdEmpresa,
                    IdFornecedor = idOrgao,
                    Origem = OrigemDasRetencoes,
                    IdOrigem = Id,
                    NumeroDocumento = NumeroNotaFiscal.ToString(),
                    Historico = retencao.NomeDoImposto + " retido na NF " + NumeroNotaFiscal + "/" + SerieNotaFiscal,
                    DataDeEmissao = DataDeEmissao.Date,
                    DataDeVencimento = vencimento,
                    Valor = retencao.ValorDaRetencao
                });
        }

        public IntegracaoDeNotaFiscalDeFornecedorBO DispensaLancamentoEmContasAPagar()
        {
            // Returns an unsaved record, dated today, marking the note as handled without a
            // payable.
            return new IntegracaoDeNotaFiscalDeFornecedorBO { IdNotaFiscalDeCompra = Id, IsContasAPagar = false, Data = DateTime.Today };
        }

        /// <summary>Uma entrega por item ligado a item de ordem de compra, na unidade do item da ordem.</summary>
        public List<EntregaDeCompraBO> GeraEntregas()
        {
            var entregas = new List<EntregaDeCompraBO>();
            // Only items linked to an order item yield a delivery. IdItemDeNotaFiscalDeCompra
            // copies item.Id, which Atualiza sets to 0 for items beyond the previous item count.
            foreach (var item in Itens.Where(i => i.IdItemDeOrdemDeCompra != null))
            {
                var ordem = Repositorio.OrdensDeCompras.ConsultaOrdemPeloIdDoItem(item.IdItemDeOrdemDeCompra.Value);
                // First throws when the order is found but does not contain this item. When the
                // order itself is not found, itemDaOrdem is null and the factor falls back to 1.
                var itemDaOrdem = ordem?.Itens.First(i => i.Id == item.IdItemDeOrdemDeCompra);
                var unidadeDaNota = item.IdUnidade == null ? null : Repositorio.UnidadesDeMedida.ConsultaUnidade(item.IdUnidade.Value);
                var unidadeDaOrdem = itemDaOrdem == null ? null : Repositorio.UnidadesDeMedida.ConsultaUnidade(itemDaOrdem.IdUnidadeDeMedida);
                // Converts to the order item's unit, then rounds to 4 decimals. For example, 2
                // note units with Multiplo 1000 against an order unit with Multiplo 1 give 2000.
                var multiplo = unidadeDaNota == null || unidadeDaOrdem == null ? 1 : unidadeDaNota.Multiplo / unidadeDaOrdem.Multiplo;
                entregas.Add(new EntregaDeCompraBO
                {
                    IdNotaFiscalDeCompra = Id,
                    IdItemDeNotaFiscalDeCompra = item.Id,
                    IdOrdemDeCompra = ordem?.Id,
                    IdItemDeOrdemDeCompra = item.IdItemDeOrdemDeCompra,
                    Quantidade = decimal.Round(item.QuantidadeLiquida * multiplo, 4)
                });
            }
            return entregas;
        }

        /// <summary>Recusa a entrega que passa a quantidade de um item de ordem de compra.</summary>
        public void VerificaQuantidadesDaOrdemDeCompra()
        {
            // Checks every item of every order this note touches, not only the items on the note,
            // using each order's Entregas as loaded. A total equal to the ordered quantity passes;
            // only a larger total throws.
            foreach (var ordem in Ordens())
                foreach (var item in ordem.Itens)
                    if (ordem.Entregas.Where(e => e.IdItemDeOrdemDeCompra == item.Id).Sum(e => e.Quantidade) > item.Quantidade)
                        throw new InvalidOperationException("A quantidade entregue de " + item.NomeDoItem + " excede a da ordem de compra!");
        }

        /// <summary>Numa ordem de serviços recorrentes, a quantidade do item vale por mês: o total entregue não passa dela vezes o número de parcelas.</summary>
        public void VerificaOrdensDeComprasDeServicosRecorrentes()
        {
            foreach (var ordem in Ordens())
                foreach (var item in ordem.Itens)
                    if (ordem.Entregas.Where(e => e.IdItemDeOrdemDeCompra == item.Id).Sum(e => e.Quantidade) > item.Quantidade * Math.Max(1, ordem.Parcelas.Count))
                        throw new InvalidOperationException("A quantidade entregue de " + item.NomeDoItem + " excede a da ordem de serviços recorrentes!");
        }

        /// <summary>
        /// Represents one line of the note, stored inside it; Atualiza creates these from the
        /// request.
        /// </summary>
        public class Item
        {
            public int Id { get; set; }

            /// <summary>Id do item de estoque.</summary>
            public int? IdItem { get; set; }

            /// <summary>
            /// Left out of JSON. Atualiza loads it, GeraMovimentos reloads it when it is null, and
            /// ContabilizaNota reads it only as cached.
            /// </summary>
            [JsonIgnore]
            public ItemDeEstoqueBO ItemDeEstoque { get; set; }

            public string Especificacoes { get; set; }

            /// <summary>Um dos DestinosDeCompras.</summary>
            public string Destino { get; set; }
            public int? IdLocalDeArmazenagem { get; set; }
            public int? IdUnidade { get; set; }
            public int? IdLote { get; set; }
            public int? IdLaudoDeQualidade { get; set; }
            public decimal Quantidade { get; set; }
            public decimal QuantidadeDescontos { get; set; }
            /// <summary>
            /// QuantidadeLiquida, not Quantidade, drives stock movements and deliveries.
            /// </summary>
            public decimal QuantidadeLiquida { get; set; }
            public decimal Valor { get; set; }
            public decimal ValorDesconto { get; set; }
            public decimal ValorFrete { get; set; }
            public decimal ValorSeguro { get; set; }
            public decimal ValorOutrasDespesas { get; set; }
            public decimal ValorLiquido { get; set; }
            public decimal ValorRateioFrete { get; set; }
            /// <summary>
            /// This is the value Valida matches against the debits, and the value that stock
            /// movements and stock-account debits carry.
            /// </summary>
            public decimal ValorFinalLiquido { get; set; }
            public string CodigoDoProdutoDoFornecedor { get; set; }

            public int? IdItemDeImobilizado { get; set; }
            public decimal? LeituraHorimetro { get; set; }
            public string Especialidade { get; set; }

            /// <summary>
            /// Atualiza resolves IdOrdemDeCompra from IdItemDeOrdemDeCompra, and Ordens reads it to
            /// find the note's orders.
            /// </summary>
            public int? IdOrdemDeCompra { get; set; }
            public int? IdItemDeOrdemDeCompra { get; set; }

            public Tributo Icms { get; set; }
            public Tributo IcmsSt { get; set; }
            public Tributo Pis { get; set; }
            public Tributo PisSt { get; set; }
            public Tributo Cofins { get; set; }
            public Tributo CofinsSt { get; set; }
            public Tributo Ipi { get; set; }

            /// <summary>
            /// Starts empty, so Valida and ContabilizaNota can call Any without a null check. An
            /// empty list sends the item to ContabilizaNota's stock-account fallback.
            /// </summary>
            public List<Partida> Debitos { get; set; } = new List<Partida>();
        }

        public class Tributo
        {
            /// <summary>
            /// Returns null for a null input, so an absent tax stays null on the item.
            /// </summary>
            public static Tributo De(NotaFiscalDeEntradaIntegracaoRequestDTO.TributoDTO dto)
            {
                return dto == null ? null : new Tributo { Cst = dto.Cst, ValorBaseDeCalculo = dto.ValorBaseDeCalculo, Aliquota = dto.Aliquota, ValorDoTributo = dto.ValorDoTributo };
            }

            public string Cst { get; set; }
            public decimal ValorBaseDeCalculo { get; set; }
            public decimal Aliquota { get; set; }
            public decimal ValorDoTributo { get; set; }
        }

        /// <summary>Débito do lançamento contábil da nota.</summary>
        public class Partida
        {
            /// <summary>
            /// Is 0 when the request gave no account.
            /// </summary>
            public int IdContaContabil { get; set; }
            public int? IdCentroDeCustos { get; set; }
            public int? IdUnidadeDeNegocio { get; set; }
            public int? IdClienteFornecedor { get; set; }
            public int? IdImovelRural { get; set; }
            public decimal Valor { get; set; }
        }

        /// <summary>
        /// A list of retentions with their sum; ValorTotal is 0 for an empty list.
        /// </summary>
        public class RetencoesBO : List<Retencao>
        {
            public decimal ValorTotal => this.Sum(r => r.ValorDaRetencao);
        }

        public class Retencao
        {
            public string NomeDoImposto { get; set; }
            public decimal ValorDaBaseDeCalculo { get; set; }
            public decimal Percentagem { get; set; }
            public decimal ValorDaRetencao { get; set; }
        }
    }
}
