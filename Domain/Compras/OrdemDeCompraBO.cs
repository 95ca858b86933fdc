/*
 * Models a purchase order that is filled from an integration request and approved against a user's
 * spending limit. Atualiza overwrites the header, rebuilds the items, their origins and the
 * installments from the request, and clears the cached requisitions so the lazy Requisicoes
 * property reloads them from the repository on the next read. Aprova converts the net value with
 * ValorLiquidoEmMoedaCorrente and compares it with the user's ValorAlcadaCompras when approval
 * goes by limit. Entregas and Medicoes query the repository on every read. All repository-backed
 * and computed members carry JsonIgnore, so Newtonsoft serialization skips them and never triggers
 * those queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Constants.Constants;
using DataTransfer.DTO;
using Domain.Administracao;
using Infra.TypeExtension;
using Newtonsoft.Json;

namespace Domain.Compras
{
    /// <summary>
    /// Ordem de compra a um fornecedor: itens (com as linhas de requisição de que vêm), parcelas,
    /// câmbio e aprovação. Guardada inteira, com os itens.
    /// </summary>
    public class OrdemDeCompraBO : BasicBO
    {
        public DateTime Data { get; set; }

        /// <summary>Um dos TiposDeOrdensDeCompras.</summary>
        public string TipoDeOrdem { get; set; }
        public string Titulo { get; set; }
        public int? IdAnoAgricola { get; set; }
        public int IdEmpresa { get; set; }
        public int? IdInscricaoEstadual { get; set; }
        public int IdFornecedor { get; set; }
        public int? IdMapa { get; set; }
        public int? IdCultura { get; set; }
        public int? IdCentroDeInvestimento { get; set; }
        public string CondicaoDePagamento { get; set; }
        public string FormaDePagamento { get; set; }
        public string PrazoDeEntrega { get; set; }
        public string NumeroDoPedido { get; set; }
        public decimal ValorBruto { get; set; }
        public decimal ValorDoDesconto { get; set; }
        public decimal ValorLiquido { get; set; }

        /// <summary>Moeda da ordem: 1 (moeda corrente) quando não há câmbio.</summary>
        public int IdMoeda { get; set; } = 1;
        public DateTime? DataDeReferenciaDoCambio { get; set; }
        public decimal? TaxaDeCambio { get; set; }

        public Endereco EnderecoDeEntrega { get; set; }
        public Endereco EnderecoDeCobranca { get; set; }
        public Endereco EnderecoDeFaturamento { get; set; }

        /// <summary>
        /// Atualiza replaces this list as a whole. Item Ids survive only by list position, not by
        /// matching content.
        /// </summary>
        public List<ItemBO> Itens { get; set; } = new List<ItemBO>();
        public List<ParcelaBO> Parcelas { get; set; } = new List<ParcelaBO>();

        /// <summary>Um dos TiposDeAprovacoesDeCompras.</summary>
        public int TipoDeAprovacao { get; set; }
        public bool IsAprovada { get; set; }
        public DateTime? DataDeAprovacao { get; set; }
        public int? IdUsuarioAprovador { get; set; }
        public bool IsCancelada { get; set; }

        /// <summary>
        /// Any approval type other than SemAlcada counts as approval by limit, and then Aprova
        /// checks the approver's ValorAlcadaCompras.
        /// </summary>
        [JsonIgnore]
        public bool IsAprovacaoPorAlcada => TipoDeAprovacao != TiposDeAprovacoesDeCompras.SemAlcada;

        /// <summary>Valor líquido convertido à moeda corrente pela taxa de câmbio, quando há.</summary>
        [JsonIgnore]
        public decimal ValorLiquidoEmMoedaCorrente => IdMoeda != 1 && TaxaDeCambio != null ? decimal.Round(ValorLiquido * TaxaDeCambio.Value, 2) : ValorLiquido;

        /// <summary>
        /// Cache behind Requisicoes. Null means not loaded yet, and Atualiza sets it back to null
        /// after the items change.
        /// </summary>
        private List<RequisicaoDeCompraBO> requisicoes;

        /// <summary>As requisições das linhas de que os itens vêm, carregadas uma vez pelo repositório.</summary>
        [JsonIgnore]
        public IEnumerable<RequisicaoDeCompraBO> Requisicoes
        {
            get
            {
                if (requisicoes == null)
                {
                    // Collects the requisition line ids from every item's origins, treats a null
                    // Origens as empty and drops duplicates. For example, origins 7, 8 and 7 give
                    // the ids [7, 8].
                    var ids = Itens.SelectMany(i => i.Origens ?? new List<OrigemBO>()).Select(o => o.IdItemDeRequisicao).Distinct().ToList();
                    // With no origins the repository is not called and an empty list is cached, so
                    // later reads return it without a query.
                    requisicoes = ids.Any() ? Repositorio.RequisicoesDeCompras.ListaRequisicoesContendo(ids) : new List<RequisicaoDeCompraBO>();
                }
                return requisicoes;
            }
        }

        /// <summary>
        /// Like Medicoes, this is not cached: each read calls the repository again with the current
        /// Id.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<EntregaDeCompraBO> Entregas => Repositorio.EntregasDeCompras.ListaEntregasDaOrdem(Id);

        [JsonIgnore]
        public IEnumerable<MedicaoDeServicoBO> Medicoes => Repositorio.MedicoesDeServicos.ListaMedicoesDaOrdem(Id);

        /// <summary>
        /// Copia a ordem recebida (validada antes). Os itens ficam na ordem recebida e mantêm os Ids
        /// dos itens de mesma posição. Uma ordem nova toma o tipo de aprovação do parâmetro
        /// TIPO_DE_APROVACAO_DE_COMPRAS e chega aprovada quando o remetente assim a envia.
        /// </summary>
        public void Atualiza(OrdemDeCompraIntegracaoRequestDTO dto)
        {
            // Nullable.Value throws when ToDateTime yields null, so the request must carry a date
            // that converts. The same holds for each installment's due date.
            Data = dto.Data.ToDateTime().Value;
            TipoDeOrdem = dto.TipoDeOrdem;
            Titulo = dto.Titulo;
            IdAnoAgricola = dto.IdAnoAgricola;
            IdEmpresa = dto.IdEmpresa;
            IdInscricaoEstadual = dto.IdInscricaoEstadual;
            IdFornecedor = dto.IdFornecedor;
            IdMapa = dto.IdMapa;
            IdCultura = dto.IdCultura;
            IdCentroDeInvestimento = dto.IdCentroDeInvestimento;
            CondicaoDePagamento = dto.CondicaoDePagamento;
            FormaDePagamento = dto.FormaDePagamento;
            PrazoDeEntrega = dto.PrazoDeEntrega;
            NumeroDoPedido = dto.NumeroDoPedido;
            ValorBruto = dto.ValorBruto;
            ValorDoDesconto = dto.ValorDoDesconto;
            ValorLiquido = dto.ValorLiquido;
            // Without Cambio the order falls back to currency 1, with no reference date and no
            // rate. ValorLiquidoEmMoedaCorrente then returns ValorLiquido unchanged.
            IdMoeda = dto.Cambio?.IdMoeda ?? 1;
            DataDeReferenciaDoCambio = dto.Cambio?.DataDeReferencia.ToDateTime();
            TaxaDeCambio = dto.Cambio?.TaxaDeCambio;
            // A null address in the request gives null here, which clears any address stored
            // before.
            EnderecoDeEntrega = Endereco.De(dto.EnderecoDeEntrega);
            EnderecoDeCobranca = Endereco.De(dto.EnderecoDeCobranca);
            EnderecoDeFaturamento = Endereco.De(dto.EnderecoDeFaturamento);

            // Keeps the old list so the new items can take Ids by index. Old Ids [10, 11, 12] with
            // four incoming items give [10, 11, 12, 0]. Two incoming items give [10, 11], and the
            // third old item leaves the order.
            var anteriores = Itens;
            // A stock item's name is read from the repository and is null when the lookup finds
            // nothing. Only free-text items use NomeDoProduto. Each origin is copied into a new
            // OrigemBO.
            Itens = dto.Itens.Select((i, n) => new ItemBO
            {
                Id = n < anteriores.Count ? anteriores[n].Id : 0,
                IdItemDeEstoque = i.IdItemDeEstoque,
                NomeDoItem = i.IdItemDeEstoque == null ? i.NomeDoProduto : Repositorio.ItensDeEstoque.Consulta(i.IdItemDeEstoque.Value)?.Nome,
                IdCultura = i.IdCultura,
                IdOperacaoAgricola = i.IdOperacaoAgricola,
                IdUnidadeDeMedida = i.IdUnidadeDeMedida,
                Quantidade = i.Quantidade,
                PrecoUnitario = i.PrecoUnitario,
                ValorBruto = i.ValorBruto,
                ValorDoDesconto = i.ValorDoDesconto,
                ValorRateioDesconto = i.ValorRateioDesconto,
                ValorLiquido = i.ValorLiquido,
                Destino = i.Destino,
                IdItemDeImobilizado = i.IdItemDeImobilizado,
                Origens = (i.Origens ?? new List<OrdemDeCompraIntegracaoRequestDTO.OrigemDTO>()).Select(o => new OrigemBO { IdItemDeRequisicao = o.IdItemDeRequisicao, Quantidade = o.Quantidade }).ToList()
            }).ToList();
            // Installments are rebuilt from scratch, and nothing from the old list is kept.
            Parcelas = dto.Parcelas.Select(p => new ParcelaBO { NumeroParcela = p.NumeroParcela, Valor = p.Valor, MesDeReferencia = p.MesDeReferencia, DataVencimento = p.DataVencimento.ToDateTime().Value }).ToList();
            // Drops the cached requisitions, which were loaded for the old origins.
            requisicoes = null;

            // Only a new order reads the approval type from the system parameter. An existing
            // order keeps the type it was created with, even if the parameter changes.
            if (Id == 0)
                TipoDeAprovacao = Repositorio.ParametrosDeSistema.ValorDeParametroAsInt("TIPO_DE_APROVACAO_DE_COMPRAS");
            // The approval flag comes from the request on every update. DataDeAprovacao and
            // IdUsuarioAprovador are left as they were.
            IsAprovada = dto.IsAprovada;
        }

        /// <summary>Aprova a ordem pelo usuário; com aprovação por alçada, o valor líquido não pode passar a alçada dele.</summary>
        public void Aprova(UsuarioBO usuario)
        {
            // Uses the converted net value and a strict comparison, so a value equal to the limit
            // passes. Example: ValorLiquido 3,000.00 in currency 2 at rate 5.1234 converts to
            // 15,370.20. A user with limit 15,000 is refused, and a user with 15,370.20 is
            // accepted. decimal.Round rounds midpoints to even.
            if (IsAprovacaoPorAlcada && usuario.ValorAlcadaCompras < ValorLiquidoEmMoedaCorrente)
                throw new InvalidOperationException("Alçada insuficiente!");
            IsAprovada = true;
            // Stamped with the local time of the machine running the code.
            DataDeAprovacao = DateTime.Now;
            IdUsuarioAprovador = usuario.Id;
        }

        /// <summary>
        /// NomeDoItem is the name copied when Atualiza ran, not a live lookup.
        /// </summary>
        public class ItemBO
        {
            public int Id { get; set; }
            public int? IdItemDeEstoque { get; set; }
            public string NomeDoItem { get; set; }
            public int? IdCultura { get; set; }
            public int? IdOperacaoAgricola { get; set; }
            public int IdUnidadeDeMedida { get; set; }
            public decimal Quantidade { get; set; }
            public decimal PrecoUnitario { get; set; }
            public decimal ValorBruto { get; set; }
            public decimal ValorDoDesconto { get; set; }
            public decimal ValorRateioDesconto { get; set; }
            public decimal ValorLiquido { get; set; }

            /// <summary>Um dos DestinosDeCompras.</summary>
            public string Destino { get; set; }
            public int? IdItemDeImobilizado { get; set; }
            /// <summary>
            /// The requisition lines this item serves, with the quantity taken from each one.
            /// </summary>
            public List<OrigemBO> Origens { get; set; } = new List<OrigemBO>();
        }

        /// <summary>Linha de requisição de compra atendida pelo item.</summary>
        public class OrigemBO
        {
            public int IdItemDeRequisicao { get; set; }
            public decimal Quantidade { get; set; }
        }

        public class ParcelaBO
        {
            public int NumeroParcela { get; set; }
            public decimal Valor { get; set; }

            /// <summary>yyyyMM, nas ordens de serviços recorrentes.</summary>
            public string MesDeReferencia { get; set; }
            public DateTime DataVencimento { get; set; }
        }

        public class Endereco
        {
            /// <summary>
            /// Copies a request address field by field. A null input gives a null address.
            /// </summary>
            public static Endereco De(OrdemDeCompraIntegracaoRequestDTO.EnderecoDTO dto)
            {
                return dto == null ? null : new Endereco { Logradouro = dto.Logradouro, Numero = dto.Numero, Complemento = dto.Complemento, Bairro = dto.Bairro, Cidade = dto.Cidade, Estado = dto.Estado, Cep = dto.Cep };
            }

            public string Logradouro { get; set; }
            public string Numero { get; set; }
            public string Complemento { get; set; }
            public string Bairro { get; set; }
            public string Cidade { get; set; }
            public string Estado { get; set; }
            public string Cep { get; set; }
        }
    }
}
