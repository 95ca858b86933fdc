/*
 * Atualiza fills the note from its DTO through a JSON merge that keeps the Id, the situation and
 * the key, and Valida checks the references and items. GeraSaidasDeEstoque must run before
 * ContabilizaVenda, because it stores on each item the ValorDaSaidaDeEstoque that the cost
 * partidas read. Every Contabiliza method builds a fresh entry through Lancamento, adds balanced
 * pairs through Partida and checks the result through Valida. They throw when the natureza or an
 * item lacks a needed account. The Itens getter links each item back to this note, which is how an
 * item reaches Repositorio for its lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Constants.VO;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.Estoques;
using Domain.Evento;
using Domain.Financeiro;
using Newtonsoft.Json;

namespace Domain.Vendas
{
    /// <summary>
    /// Nota fiscal de saída (ou de entrada emitida pela empresa, tpNF 0), guardada inteira com os itens,
    /// as duplicatas, os volumes e os eventos da NF-e. Gera as saídas de estoque nas fichas, as entradas de
    /// uma devolução e os lançamentos contábeis da venda.
    /// </summary>
    public class NotaFiscalDeSaidaBO : BasicBO
    {
        /// <summary>
        /// Tags the stock movements and the venda, devolução and entrada entries; the two constants
        /// below tag only the entrada-em-estoque and embarque-direto entries.
        /// </summary>
        public const string Origem = "Nota Fiscal de Saída";
        public const string OrigemBaixaDeEstoque = "Baixa de Estoque NF Saída";
        public const string OrigemEmbarqueDireto = "Embarque Direto NF Saída";

        /// <summary>
        /// Backing field so the getter can set each item's Nota before handing the list out.
        /// </summary>
        private List<Item> itens = new List<Item>();

        public int IdEmpresa { get; set; }
        public int? IdInscricaoEstadual { get; set; }
        public int IdCliente { get; set; }
        public int IdNaturezaDeOperacao { get; set; }
        public int? IdLocalDeEntrega { get; set; }
        public int? IdTransportadora { get; set; }
        public int? IdPedidoDeVenda { get; set; }
        public string SerieNotaFiscal { get; set; }
        public int NumeroNotaFiscal { get; set; }
        public DateTime DataDeEmissao { get; set; }
        public DateTime DataDeSaida { get; set; }
        public DateTime? DataPrevistaDeEntrega { get; set; }
        /// <summary>0 entrada, 1 saída (tpNF).</summary>
        public int TipoDeNotaFiscal { get; set; }
        public int? Finalidade { get; set; }
        public int? IsConsumidorFinal { get; set; }
        public bool IsNotaFiscalFatura { get; set; }
        public bool IsDevolucao { get; set; }
        public bool IsDevolucaoDeAtivoImobilizado { get; set; }
        public int? ModalidadeFrete { get; set; }
        public string PlacaDoVeiculo { get; set; }
        public UnidadeDaFederacaoBO UnidadeDaFederacaoDoVeiculo { get; set; }
        public string PlacaDoReboque { get; set; }
        public UnidadeDaFederacaoBO UnidadeDaFederacaoDoReboque { get; set; }
        public string InformacoesAdicionaisFisco { get; set; }
        public string InformacoesComplementares { get; set; }
        public List<DuplicataBO> Duplicatas { get; set; } = new List<DuplicataBO>();
        public List<VolumeBO> Volumes { get; set; } = new List<VolumeBO>();
        public List<NotaReferenciadaBO> NotasReferenciadas { get; set; } = new List<NotaReferenciadaBO>();
        public DadosAgropecuariosBO DadosAgropecuarios { get; set; }

        /// <summary>null = não transmitida; "Enviada", "Autorizada", "Rejeitada" ou "Cancelada".</summary>
        public string SituacaoNFe { get; set; }
        public string ChaveDeAcesso { get; set; }
        public string NumeroProtocolo { get; set; }
        public string ArquivoXml { get; set; }
        public List<NotaFiscalDeSaidaDTO.EventoDTO> Eventos { get; set; } = new List<NotaFiscalDeSaidaDTO.EventoDTO>();

        public List<Item> Itens
        {
            get
            {
                // Relinks on every read, so items added to the list or read from JSON get their
                // Nota before ItemDeEstoque or UnidadeDeMedida runs.
                itens.ForEach(i => i.Nota = this);
                return itens;
            }
            // A null assignment, as from JSON, becomes an empty list.
            set { itens = value ?? new List<Item>(); }
        }

        [JsonIgnore] public bool IsSaida => TipoDeNotaFiscal == TipoDeNotaFiscalVO.Saida.Id;
        /// <summary>
        /// Both compare with TipoDeNotaFiscalVO ids; a value matching neither makes both false.
        /// </summary>
        [JsonIgnore] public bool IsEntrada => TipoDeNotaFiscal == TipoDeNotaFiscalVO.Entrada.Id;
        /// <summary>
        /// Sums the items' stored ValorLiquido; nothing is recomputed from quantity and price here.
        /// </summary>
        [JsonIgnore] public decimal ValorLiquido => Itens.Sum(i => i.ValorLiquido);
        [JsonIgnore] public bool IsPossuiIbsCbs => Itens.Any(i => i.IbsCbs != null);
        /// <summary>
        /// Only these items move stock, in GeraSaidasDeEstoque, GeraEntradasEmEstoque and the cost
        /// partidas.
        /// </summary>
        [JsonIgnore] public IEnumerable<Item> ItensComIndicacaoDeLocalDeArmazenagem => Itens.Where(i => i.IdLocalDeArmazenagem != null);
        /// <summary>
        /// These items drive the embarque-direto entries, whether or not they also name a local.
        /// </summary>
        [JsonIgnore] public IEnumerable<Item> ItensComIndicacaoDeLavouraDeOrigem => Itens.Where(i => i.IdLavouraDeOrigem != null);
        /// <summary>
        /// These lookups query Repositorio on every read and stay out of the JSON.
        /// </summary>
        [JsonIgnore] public EmpresaBO Empresa => Repositorio.Empresas.ConsultaEmpresa(IdEmpresa);
        [JsonIgnore] public InscricaoEstadualBO InscricaoEstadual => IdInscricaoEstadual == null ? null : Repositorio.InscricoesEstaduais.Consulta(IdInscricaoEstadual.Value);
        [JsonIgnore] public ClienteFornecedorBO Cliente => Repositorio.ClientesFornecedores.Consulta(IdCliente);
        [JsonIgnore] public ClienteFornecedorBO LocalDeEntrega => IdLocalDeEntrega == null ? null : Repositorio.ClientesFornecedores.Consulta(IdLocalDeEntrega.Value);
        [JsonIgnore] public ClienteFornecedorBO Transportadora => IdTransportadora == null ? null : Repositorio.ClientesFornecedores.Consulta(IdTransportadora.Value);
        [JsonIgnore] public NaturezaDeOperacaoBO NaturezaDeOperacao => Repositorio.NaturezasDeOperacoes.Consulta(IdNaturezaDeOperacao);

        /// <summary>Totais de IBS e CBS da nota, somados dos itens.</summary>
        [JsonIgnore]
        public TotaisDeIbsCbs IBSCBSTot
        {
            get
            {
                // Items without IbsCbs are skipped and soma counts a null field as 0, so items
                // with ValorIbsUf 10, null and 5 give VIBSUF 15. With no IBS/CBS items, every
                // total is 0.
                var ibsCbs = Itens.Select(i => i.IbsCbs).Where(i => i != null).ToList();
                // Local helper, so each total is one lambda over the same filtered list.
                decimal soma(Func<IbsCbsBO, decimal?> valor) => ibsCbs.Sum(i => valor(i) ?? 0);
                return new TotaisDeIbsCbs
                {
                    VBCIBSCBS = soma(i => i.ValorBcIbsCbs),
                    GIBS = new TotaisDeIbsCbs.TotaisDoIbs
                    {
                        GIBSUF = new TotaisDeIbsCbs.TotaisDoIbsUf { VDif = soma(i => i.ValorDiferimentoIbsUf), VDevTrib = soma(i => i.ValorDevolucaoTributoIbsUf), VIBSUF = soma(i => i.ValorIbsUf) },
                        GIBSMun = new TotaisDeIbsCbs.TotaisDoIbsMun { VDif = soma(i => i.ValorDiferimentoIbsMunicipio), VDevTrib = soma(i => i.ValorDevolucaoTributoIbsMunicipio), VIBSMun = soma(i => i.ValorIbsMunicipio) },
                        VIBS = soma(i => i.ValorIbs),
                        VCredPres = soma(i => i.ValorCredPresIbs),
                        VCredPresCondSus = soma(i => i.ValorCredPresCondSusIbs)
                    },
                    GCBS = new TotaisDeIbsCbs.TotaisDaCbs
                    {
                        VDif = soma(i => i.ValorDiferimentoCbs),
                        VDevTrib = soma(i => i.ValorDevolucaoTributoCbs),
                        VCBS = soma(i => i.ValorCbs),
                        VCredPres = soma(i => i.ValorCredPresCbs),
                        VCredPresCondSus = soma(i => i.ValorCredPresCondSusCbs)
                    }
                };
            }
        }

        /// <summary>Copia a nota recebida: cabeçalho, itens (na ordem recebida), duplicatas e demais grupos.</summary>
        public void Atualiza(NotaFiscalDeSaidaDTO dto)
        {
            // Saved before the merge, which overwrites any property whose name matches one in the
            // DTO.
            var id = Id;
            var numero = NumeroNotaFiscal;
            var situacao = SituacaoNFe;
            var chave = ChaveDeAcesso;
            // Replace builds new lists instead of appending to the current ones. Ignored nulls
            // leave the current value wherever the DTO sends null.
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(dto), this, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace, NullValueHandling = NullValueHandling.Ignore });
            // A blank number in the DTO keeps the number the note already had.
            if (string.IsNullOrWhiteSpace(dto.NumeroNotaFiscal))
                NumeroNotaFiscal = numero;
            // Restored after the merge so a DTO cannot change the note's identity, NF-e situation
            // or access key.
            Id = id;
            SituacaoNFe = situacao;
            ChaveDeAcesso = chave;
        }

        /// <summary>Recusa a nota sem empresa, cliente, natureza de operação, itens, ou com item de quantidade não positiva.</summary>
        public void Valida()
        {
            // The checks run in this order, and the first failure is the one reported.
            if (Empresa == null)
                throw new InvalidOperationException("Empresa não encontrada!");
            if (Cliente == null)
                throw new InvalidOperationException("Cliente não encontrado!");
            if (NaturezaDeOperacao == null)
                throw new InvalidOperationException("Natureza de operação não encontrada!");
            if (!Itens.Any())
                throw new InvalidOperationException("Informe os itens da nota fiscal!");
            // A quantity of zero is refused, as is a negative one.
            if (Itens.Any(i => i.Quantidade <= 0))
                throw new InvalidOperationException("A quantidade de cada item deve ser maior que zero!");
            // An item with a local must also name its stock item, because the stock methods match
            // fichas and movements on both.
            if (ItensComIndicacaoDeLocalDeArmazenagem.Any(i => i.IdItem == null))
                throw new InvalidOperationException("Item com local de armazenagem e sem item de estoque!");
        }

        /// <summary>Lança a saída de cada item com local nas fichas (pelo custo médio) e devolve os eventos das fichas tocadas.</summary>
        public List<EventoBO> GeraSaidasDeEstoque(List<FichaDeEstoqueBO> fichas)
        {
            var tocadas = new List<FichaDeEstoqueBO>();
            // Items without IdItem are passed over here; Valida rejects them beforehand.
            foreach (var item in ItensComIndicacaoDeLocalDeArmazenagem.Where(i => i.IdItem != null))
            {
                // The caller must pass a ficha for every combination of local, item and lote.
                // First throws when none matches, and a null IdLote matches only a ficha whose
                // IdLote is null.
                var ficha = fichas.First(f => f.IdLocalDeArmazenagem == item.IdLocalDeArmazenagem && f.IdItemDeEstoque == item.IdItem && f.IdLote == item.IdLote);
                // The value the ficha returns is kept on the item for ContabilizaVenda.
                item.ValorDaSaidaDeEstoque = ficha.Saida(Origem, Id, DataDeSaida, item.Quantidade, Historico).Valor;
                // A ficha shared by several items is recorded once, so it is recalculated once.
                if (!tocadas.Contains(ficha))
                    tocadas.Add(ficha);
            }
            // Recalculation runs after all saídas are posted, and the events of every touched
            // ficha are joined into one list.
            return tocadas.SelectMany(f => f.Recalcula()).ToList();
        }

        /// <summary>Entradas em estoque dos itens com local, pelo valor dos itens (devolução recebida).</summary>
        public List<MovimentoDeEstoqueBO> GeraEntradasEmEstoque()
        {
            // Entries are valued at each item's ValorTotal, not at a cost, and dated by
            // DataDeSaida like the saídas.
            return ItensComIndicacaoDeLocalDeArmazenagem.Where(i => i.IdItem != null).Select(i => new MovimentoDeEstoqueBO
            {
                Repositorio = Repositorio,
                Origem = Origem,
                IdOrigem = Id,
                Data = DataDeSaida,
                IdLocalDeArmazenagem = i.IdLocalDeArmazenagem.Value,
                IdItemDeEstoque = i.IdItem.Value,
                IdLote = i.IdLote,
                IsEntrada = true,
                Quantidade = i.Quantidade,
                Valor = i.ValorTotal,
                Historico = Historico
            }).ToList();
        }

        /// <summary>Venda: clientes contra receita pelo valor líquido; custo contra o estoque de cada item pelo valor da saída.</summary>
        public LancamentoContabilBO ContabilizaVenda()
        {
            // Expects a NaturezaDeOperacao that exists, as Valida checks.
            var lancamento = Lancamento(Origem, "Venda " + Historico);
            // Example: a ValorLiquido of 1000 gives a debit of 1000 on the natureza's debit
            // account and a credit of 1000 on its credit account. A missing account throws through
            // ContaDe.
            Partida(lancamento, ContaDe(NaturezaDeOperacao.IdContaContabilDeDebito, "débito"), ContaDe(NaturezaDeOperacao.IdContaContabilDeCredito, "crédito"), ValorLiquido);
            // Without a custo account, the cost partidas are skipped rather than refused, unlike
            // the other entries that need that account.
            if (NaturezaDeOperacao.IdContaContabilDeCusto != null)
                foreach (var item in ItensComIndicacaoDeLocalDeArmazenagem.Where(i => i.ValorDaSaidaDeEstoque != 0))
                    Partida(lancamento, NaturezaDeOperacao.IdContaContabilDeCusto.Value, ContaDeEstoque(item), item.ValorDaSaidaDeEstoque);
            return Valida(lancamento);
        }

        /// <summary>Devolução de compra: fornecedor (débito) contra o crédito da natureza pelo valor líquido.</summary>
        public LancamentoContabilBO ContabilizaDevolucaoDeCompra()
        {
            var lancamento = Lancamento(Origem, "Devolução " + Historico);
            // Same accounts and direction as the revenue pair of a venda, with no cost partidas.
            Partida(lancamento, ContaDe(NaturezaDeOperacao.IdContaContabilDeDebito, "débito"), ContaDe(NaturezaDeOperacao.IdContaContabilDeCredito, "crédito"), ValorLiquido);
            return Valida(lancamento);
        }

        /// <summary>Nota de entrada: o inverso da venda (receita contra clientes) pelo valor líquido.</summary>
        public LancamentoContabilBO ContabilizaEntradas()
        {
            var lancamento = Lancamento(Origem, "Entrada " + Historico);
            // The roles swap: the natureza's credit account is debited and its debit account is
            // credited.
            Partida(lancamento, ContaDe(NaturezaDeOperacao.IdContaContabilDeCredito, "crédito"), ContaDe(NaturezaDeOperacao.IdContaContabilDeDebito, "débito"), ValorLiquido);
            return Valida(lancamento);
        }

        /// <summary>Volta ao estoque: estoque de cada item contra o custo da natureza pelo valor da entrada.</summary>
        public LancamentoContabilBO ContabilizaEntradasEmEstoque()
        {
            // Tagged with OrigemBaixaDeEstoque instead of Origem, so its origin differs from the
            // note's main entry.
            var lancamento = Lancamento(OrigemBaixaDeEstoque, "Entrada em estoque " + Historico);
            // Here a natureza without a custo account throws, and only items with a nonzero
            // ValorTotal enter.
            foreach (var item in ItensComIndicacaoDeLocalDeArmazenagem.Where(i => i.ValorTotal != 0))
                Partida(lancamento, ContaDeEstoque(item), ContaDe(NaturezaDeOperacao.IdContaContabilDeCusto, "custo"), item.ValorTotal);
            return Valida(lancamento);
        }

        /// <summary>Embarque direto da lavoura: custo contra o estoque do item pelo valor dos itens.</summary>
        public LancamentoContabilBO ContabilizaEmbarqueDireto()
        {
            return EmbarqueDireto(false);
        }

        public LancamentoContabilBO ContabilizaDevolucaoDeEmbarqueDireto()
        {
            return EmbarqueDireto(true);
        }

        private LancamentoContabilBO EmbarqueDireto(bool isDevolucao)
        {
            // The isDevolucao flag picks the history prefix here and the partida direction in the
            // loop.
            var lancamento = Lancamento(OrigemEmbarqueDireto, (isDevolucao ? "Devolução de embarque direto " : "Embarque direto ") + Historico);
            // Resolved once before the loop, so a missing custo account throws even when no item
            // qualifies.
            var custo = ContaDe(NaturezaDeOperacao.IdContaContabilDeCusto, "custo");
            foreach (var item in ItensComIndicacaoDeLavouraDeOrigem.Where(i => i.ValorTotal != 0))
                Partida(lancamento, isDevolucao ? ContaDeEstoque(item) : custo, isDevolucao ? custo : ContaDeEstoque(item), item.ValorTotal);
            return Valida(lancamento);
        }

        public void RegistraCancelamentoDeNFe(NotaFiscalDeSaidaDTO.EventoDTO evento)
        {
            RegistraEvento("Cancelada", evento);
        }

        public void RegistraAutorizacaoDeUsoDeNFe(NotaFiscalDeSaidaDTO.EventoDTO evento)
        {
            // All three events go through RegistraEvento; only the authorization also stores the
            // key, protocol and XML.
            RegistraEvento("Autorizada", evento);
            ChaveDeAcesso = evento.ChaveDeAcesso;
            NumeroProtocolo = evento.NumeroProtocolo;
            ArquivoXml = evento.ArquivoXml;
        }

        public void RegistraRejeicaoDeNFe(NotaFiscalDeSaidaDTO.EventoDTO evento)
        {
            RegistraEvento("Rejeitada", evento);
        }

        private void RegistraEvento(string situacao, NotaFiscalDeSaidaDTO.EventoDTO evento)
        {
            // The situation is that of the last event registered, while Eventos keeps all of them
            // in order.
            SituacaoNFe = situacao;
            Eventos.Add(evento);
        }

        /// <summary>
        /// Example: number 123 and series "1" give "NF 123/1".
        /// </summary>
        private string Historico => string.Format("NF {0}/{1}", NumeroNotaFiscal, SerieNotaFiscal);

        private LancamentoContabilBO Lancamento(string origem, string historico)
        {
            // Always a new entry: unlike CTeBO.Contabiliza, nothing earlier is looked up, and
            // every entry is dated by DataDeSaida.
            return new LancamentoContabilBO { Repositorio = Repositorio, Origem = origem, IdOrigem = Id, DataReferencia = DataDeSaida, Historico = historico };
        }

        private static void Partida(LancamentoContabilBO lancamento, int debito, int credito, decimal valor)
        {
            // Each call adds one debit and an equal credit, so the entry stays balanced as pairs
            // accumulate.
            lancamento.Partidas.Add(new LancamentoContabilBO.Partida { IdContaContabil = debito, ValorDebito = valor });
            lancamento.Partidas.Add(new LancamentoContabilBO.Partida { IdContaContabil = credito, ValorCredito = valor });
        }

        private LancamentoContabilBO Valida(LancamentoContabilBO lancamento)
        {
            lancamento.Valida();
            return lancamento;
        }

        private int ContaDe(int? idConta, string nome)
        {
            // The message names the natureza's description and the missing role, such as "custo".
            return idConta ?? throw new InvalidOperationException(string.Format("A natureza de operação {0} não tem conta contábil de {1}!", NaturezaDeOperacao.Descricao, nome));
        }

        private int ContaDeEstoque(Item item)
        {
            var itemDeEstoque = item.ItemDeEstoque;
            // Throws when the item has no stock item or that stock item has no account. The
            // message falls back to Especificacoes when there is no stock item.
            return itemDeEstoque?.IdContaContabil ?? throw new InvalidOperationException(string.Format("O item de estoque {0} não tem conta contábil!", itemDeEstoque?.Nome ?? item.Especificacoes));
        }

        public class Item
        {
            public int Id { get; set; }
            /// <summary>Id do item de estoque.</summary>
            public int? IdItem { get; set; }
            public int? IdUnidadeDeMedida { get; set; }
            public int? IdLocalDeArmazenagem { get; set; }
            public int? IdLote { get; set; }
            public int? IdLavouraDeOrigem { get; set; }
            public string Especificacoes { get; set; }
            public string InformacoesAdicionais { get; set; }
            public string CodigoBeneficioFiscalUF { get; set; }
            public int? CfopSaida { get; set; }
            public decimal Quantidade { get; set; }
            public decimal ValorUnitario { get; set; }
            /// <summary>
            /// ValorTotal values the stock entries and the embarque entries, while ValorLiquido
            /// below feeds the note's revenue total.
            /// </summary>
            public decimal ValorTotal { get; set; }
            public decimal QuantidadeTributavel { get; set; }
            public decimal ValorUnitarioDeTributacao { get; set; }
            public decimal ValorFrete { get; set; }
            public decimal ValorSeguro { get; set; }
            public decimal ValorDesconto { get; set; }
            public decimal ValorOutrasDespesas { get; set; }
            public decimal ValorDosTributos { get; set; }
            public decimal ValorLiquido { get; set; }
            public decimal ValorBcIcms { get; set; }
            public decimal AliquotaIcms { get; set; }
            public decimal ValorIcms { get; set; }
            public decimal ValorIcmsDevido { get; set; }
            public decimal PercReducaoBcIcms { get; set; }
            public decimal ValorIcmsDesonerado { get; set; }
            public decimal PercDiferimentoIcms { get; set; }
            public decimal ValorIcmsDiferido { get; set; }
            public decimal ValorBcIcmsSt { get; set; }
            public decimal AliquotaIcmsSt { get; set; }
            public decimal ValorIcmsSt { get; set; }
            public decimal AliquotaIpi { get; set; }
            public decimal ValorIpi { get; set; }
            public decimal ValorBcPis { get; set; }
            public decimal AliquotaPis { get; set; }
            public decimal ValorPis { get; set; }
            public decimal ValorBcPisSt { get; set; }
            public decimal AliquotaPisSt { get; set; }
            public decimal ValorPisSt { get; set; }
            public decimal ValorBcCofins { get; set; }
            public decimal AliquotaCofins { get; set; }
            public decimal ValorCofins { get; set; }
            public decimal ValorBcCofinsSt { get; set; }
            public decimal AliquotaCofinsSt { get; set; }
            public decimal ValorCofinsSt { get; set; }
            public decimal ValorBcIcmsUfDestino { get; set; }
            public decimal AliquotaIcmsUfDestino { get; set; }
            public decimal AliquotaIcmsInterestadual { get; set; }
            public decimal ValorIcmsUfDestino { get; set; }
            public string CstIcms { get; set; }
            public string Csosn { get; set; }
            public int? ModalidadeBcIcms { get; set; }
            public int? ModalidadeBcIcmsSt { get; set; }
            public int? MotivoDesoneracaoIcms { get; set; }
            public string CstIpi { get; set; }
            public string CEnqIpi { get; set; }
            public string CstPis { get; set; }
            public string CstCofins { get; set; }
            public IbsCbsBO IbsCbs { get; set; }
            /// <summary>Valor da saída de estoque (custo médio), dado ao gerar as saídas.</summary>
            public decimal ValorDaSaidaDeEstoque { get; set; }

            /// <summary>
            /// Set only through the note's Itens getter. An item obtained any other way has none,
            /// and the lookups below need it.
            /// </summary>
            [JsonIgnore] public NotaFiscalDeSaidaBO Nota { get; set; }
            [JsonIgnore] public ItemDeEstoqueBO ItemDeEstoque => IdItem == null ? null : Nota.Repositorio.ItensDeEstoque.Consulta(IdItem.Value);
            /// <summary>
            /// Uses the item's own unit, else the stock item's unit, else 0.
            /// </summary>
            [JsonIgnore] public UnidadeDeMedidaBO UnidadeDeMedida => Nota.Repositorio.UnidadesDeMedida.ConsultaUnidade(IdUnidadeDeMedida ?? ItemDeEstoque?.IdUnidadeDeMedida ?? 0);
        }

        public class DuplicataBO
        {
            /// <summary>
            /// Kept as data only; nothing in this class creates receivables from these parcels.
            /// </summary>
            public string NumeroParcela { get; set; }
            public DateTime DataVencimento { get; set; }
            public decimal ValorPrincipal { get; set; }
            public decimal ValorDasRetencoes { get; set; }
        }

        public class VolumeBO
        {
            public int? Quantidade { get; set; }
            public string Especie { get; set; }
            public decimal? PesoLiquido { get; set; }
            public decimal? PesoBruto { get; set; }
        }

        public class NotaReferenciadaBO
        {
            public string ChaveDeAcesso { get; set; }
        }

        public class DadosAgropecuariosBO
        {
            /// <summary>
            /// Each flag sits next to the group it marks; nothing here checks that the two agree.
            /// </summary>
            public bool IsDefensivos { get; set; }
            public List<DefensivoBO> Defensivos { get; set; } = new List<DefensivoBO>();
            public bool IsGuiaDeTransito { get; set; }
            public GuiaDeTransitoBO GuiaDeTransito { get; set; }
        }

        public class DefensivoBO
        {
            public string NumeroDoReceituario { get; set; }
            public string CpfDoResponsavel { get; set; }
        }

        public class GuiaDeTransitoBO
        {
            public string Tipo { get; set; }
            public string UFDeEmissao { get; set; }
            public string Serie { get; set; }
            public string Numero { get; set; }
        }
    }
}
