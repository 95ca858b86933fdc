/*
 * Validates a purchase order integration request against fixed rules, system parameters and
 * records fetched through IRepositorio, and collects Portuguese error messages instead of stopping
 * at the first failure. ValidaOrdem stores the request in a field and then runs the header checks,
 * the per-item checks and the installment checks in that order, all appending to one shared list
 * that it returns. The header checks also reconcile the order totals with the item sums and pass
 * each optional address to a length and CEP check. The item checks load every referenced purchase
 * requisition in one repository call before looping. Missing installments raise an exception
 * rather than adding a message.
 */
namespace VeldeVik.localServices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Constants = Constants.Constants;
    using DataTransfer.DTO;
    using Domain.Compras;
    using Domain.ContabilidadeGerencial;
    using Domain.Imobilizado;
    using Domain.interfaces;
    using Infra;
    using Infra.Service;
    using Infra.TypeExtension;

    /// <summary>
    /// Holds per-instance state: the repository, the request being checked and the error list. Each
    /// call to ValidaOrdem overwrites the request but appends to the same list.
    /// </summary>
    public class OrdemDeCompraIntegracaoValidator
    {
        private readonly IRepositorio repositorio;
        /// <summary>
        /// Set by ValidaOrdem before any private check runs. The private methods read the request
        /// from this field instead of taking it as a parameter, so none of them can be called
        /// before ValidaOrdem.
        /// </summary>
        private OrdemDeCompraIntegracaoRequestDTO ordemDTO;
        /// <summary>
        /// Created once per instance and never cleared. A second ValidaOrdem call on the same
        /// instance appends to the messages of the first, and both calls return this same list
        /// object.
        /// </summary>
        private readonly List<string> erros = new List<string>();

        public OrdemDeCompraIntegracaoValidator(IRepositorio repositorio)
        {
            this.repositorio = repositorio;
        }

        /// <summary>
        /// Returns an empty list when every check passes. The installment checks run last and can
        /// throw, so the messages already gathered never reach the caller in that case.
        /// </summary>
        public List<string> ValidaOrdem(OrdemDeCompraIntegracaoRequestDTO ordemDTO)
        {
            this.ordemDTO = ordemDTO;
            validaDadosGerais();
            validaItens();
            validaParcelas();
            return erros;
        }

        private void validaDadosGerais()
        {
            // ToDateTime yields a nullable value, and null covers both a missing date and an
            // unparsable one. The else-if chain reports only the first problem: missing, then
            // before the earliest SqlDateTime, then after today.
            var data = ordemDTO.Data.ToDateTime();
            if (data == null)
            {
                erros.Add("Data inválida!");
            }
            else if (data < System.Data.SqlTypes.SqlDateTime.MinValue.Value)
            {
                erros.Add(string.Format("Data não pode ser anterior a {0:dd/MM/yyyy}!", System.Data.SqlTypes.SqlDateTime.MinValue.Value));
            }
            else if (data > DateTime.Today)
            {
                erros.Add("Data não pode ser posterior a hoje!");
            }
            if (string.IsNullOrWhiteSpace(ordemDTO.TipoDeOrdem))
            {
                erros.Add("Tipo de ordem não informado!");
            }
            else if (!Constants.TiposDeOrdensDeCompras.Tipos.Contains(ordemDTO.TipoDeOrdem))
            {
                erros.Add("Tipo de ordem inválido!");
            }
            // The title is optional. Only its length is checked, and null or blank titles skip the
            // check.
            if (!string.IsNullOrWhiteSpace(ordemDTO.Titulo) && ordemDTO.Titulo.Length > 80)
            {
                erros.Add("Título da ordem excede o limite de 80 caracteres!");
            }
            // The year is looked up only when an id is sent. The `?? 0` fallback never applies
            // because of the null guard.
            if (ordemDTO.IdAnoAgricola != null)
            {
                var ano = repositorio.AnosAgricolas.ConsultaAno(ordemDTO.IdAnoAgricola ?? 0);
                if (ano == null)
                {
                    erros.Add("Ano agrícola não encontrado!");
                }
            }
            // Zero stands for a company that was not informed. Otherwise existence, the active
            // flag and the permitted-company list are checked in that order, and only the first
            // failure is reported.
            if (ordemDTO.IdEmpresa == 0)
            {
                erros.Add("Empresa não informada!");
            }
            else
            {
                var empresa = repositorio.Empresas.ConsultaEmpresa(ordemDTO.IdEmpresa);
                if (empresa == null)
                {
                    erros.Add("Empresa não encontrada!");
                }
                else if (!empresa.Ativa)
                {
                    erros.Add("Empresa inativa!");
                }
                else if (!repositorio.Empresas.ListaIdsDasEmpresasPermitidas().Contains(ordemDTO.IdEmpresa))
                {
                    erros.Add("Empresa não permitida!");
                }
            }
            // The state registration must exist, be active and belong to IdEmpresa from the
            // request. That comparison runs even when the company itself was rejected above.
            if (ordemDTO.IdInscricaoEstadual != null)
            {
                var inscricaoEstadual = repositorio.InscricoesEstaduais.Consulta((int)ordemDTO.IdInscricaoEstadual);
                if (inscricaoEstadual == null)
                {
                    erros.Add("Inscrição estadual não encontrada!");
                }
                else if (!inscricaoEstadual.Ativa)
                {
                    erros.Add("Inscrição estadual inativa!");
                }
                else if (inscricaoEstadual.IdEmpresa != ordemDTO.IdEmpresa)
                {
                    erros.Add("Inscrição estadual não pertence à empresa informada!");
                }
            }
            // Exchange data is optional. When present, the currency, the reference date and the
            // rate are each checked independently, so one block can add up to three messages.
            if (ordemDTO.Cambio != null)
            {
                // Id 0 means no currency was informed. Id 1 is rejected because, as the message
                // says, it is the current currency, which makes no sense for exchange data. Any
                // other id must exist in the repository.
                switch (ordemDTO.Cambio.IdMoeda)
                {
                    case 0:
                        erros.Add("Moeda não informada!");
                        break;
                    case 1:
                        erros.Add("Para informação de câmbio não utilize a moeda corrente!");
                        break;
                    default:
                        var moeda = repositorio.Moedas.ConsultaMoeda(ordemDTO.Cambio.IdMoeda);
                        if (moeda == null)
                        {
                            erros.Add("Moeda não encontrada!");
                        }
                        break;
                }
                // The reference date must be present, not after today and not before
                // SqlDateTime.MinValue. Here the future check comes before the lower bound, but
                // because the two ranges do not overlap, the outcome matches the order used for
                // the order date.
                var dataDeReferencia = ordemDTO.Cambio.DataDeReferencia.ToDateTime();
                if (dataDeReferencia == null)
                {
                    erros.Add("Data de referência do câmbio não informada!");
                }
                else if (dataDeReferencia > DateTime.Today)
                {
                    erros.Add("Data de referência do câmbio não pode ser futura!");
                }
                else if (dataDeReferencia < System.Data.SqlTypes.SqlDateTime.MinValue.Value)
                {
                    erros.Add(string.Format("Data de referência do câmbio não pode ser anterior a {0:dd/MM/yyyy}!", System.Data.SqlTypes.SqlDateTime.MinValue.Value));
                }
                // A zero or negative rate fails. Both a missing and a bad value share this one
                // message.
                if (ordemDTO.Cambio.TaxaDeCambio <= 0)
                {
                    erros.Add("Taxa de câmbio não informada ou inválida!");
                }
            }
            // Zero means no supplier. A found record must be active and flagged as a supplier, and
            // only the first failing condition is reported.
            if (ordemDTO.IdFornecedor == 0)
            {
                erros.Add("Fornecedor não informado!");
            }
            else
            {
                var fornecedor = repositorio.ClientesFornecedores.Consulta(ordemDTO.IdFornecedor);
                if (fornecedor == null)
                {
                    erros.Add("Fornecedor não encontrado!");
                }
                else if (!fornecedor.Ativo)
                {
                    erros.Add("Fornecedor inativo!");
                }
                else if (!fornecedor.IsFornecedor)
                {
                    erros.Add("Cadastro não identificado como fornecedor!");
                }
            }
            if (ordemDTO.IdMapa != null)
            {
                var mapa = repositorio.MapasDeCotacoes.ConsultaMapa((int)ordemDTO.IdMapa);
                if (mapa == null)
                {
                    erros.Add("Mapa de cotações não encontrado!");
                }
            }
            if (ordemDTO.IdCultura != null)
            {
                var cultura = repositorio.Culturas.Consulta((int)ordemDTO.IdCultura);
                if (cultura == null)
                {
                    erros.Add("Cultura não encontrada!");
                }
            }
            // The system parameter makes the investment center mandatory. When an id is sent, it
            // is always validated whether or not the parameter is on: it must exist, be active and
            // be a top-level unit, meaning IdUnidadeMae is null.
            if (repositorio.ParametrosDeSistema.ValorDeParametroAsBool("CLASSIFICAR_TITULOS_POR_UNIDADE_DE_NEGOCIO")
                &&
                ordemDTO.IdCentroDeInvestimento == null)
            {
                erros.Add("Centro de investimento não informado!");
            }
            else if (ordemDTO.IdCentroDeInvestimento != null)
            {
                var centroDeInvestimento = repositorio.UnidadesDeNegocio.ConsultaUnidade((int)ordemDTO.IdCentroDeInvestimento);
                if (centroDeInvestimento == null)
                {
                    erros.Add("Centro de investimento não encontrado!");
                }
                else if (!centroDeInvestimento.Ativa)
                {
                    erros.Add("Centro de investimento inativo!");
                }
                else if (centroDeInvestimento.IdUnidadeMae != null)
                {
                    erros.Add("Centro de investimento não pode ser uma unidade filha!");
                }
            }
            // Rejects null, empty or whitespace-only payment conditions. Trimming leaves a blank
            // string with length zero.
            if (String.IsNullOrEmpty(ordemDTO.CondicaoDePagamento) || ordemDTO.CondicaoDePagamento.Trim().Length == 0)
            {
                erros.Add("Condições de pagamento não informadas!");
            }
            // The payment form must be one of the fixed values in
            // Constants.FormasDePagamentoDeOrdensDeCompra.Itens. The comparison uses exact string
            // equality.
            if (string.IsNullOrWhiteSpace(ordemDTO.FormaDePagamento))
            {
                erros.Add("Forma de pagamento não informada!");
            }
            else if (!Constants.FormasDePagamentoDeOrdensDeCompra.Itens.Contains(ordemDTO.FormaDePagamento))
            {
                erros.Add("Forma de pagamento inválida!");
            }
            // The parameter only decides whether a blank delivery term is an error. A non-blank
            // term is always limited to 150 characters.
            if (repositorio.ParametrosDeSistema.ValorDeParametroAsBool("ORDEM_DE_COMPRA_PRAZO_DE_ENTREGA_OBRIGATORIO")
                &&
                String.IsNullOrWhiteSpace(ordemDTO.PrazoDeEntrega))
            {
                erros.Add("Prazo de entrega não informado!");
            }
            else if (!String.IsNullOrWhiteSpace(ordemDTO.PrazoDeEntrega) && ordemDTO.PrazoDeEntrega.Length > 150)
            {
                erros.Add("Prazo de entrega excede o limite de 150 caracteres!");
            }
            if (!String.IsNullOrWhiteSpace(ordemDTO.NumeroDoPedido) && ordemDTO.NumeroDoPedido.Length > 50)
            {
                erros.Add("Número do pedido excede o limite de 50 caracteres!");
            }
            // The totals are reconciled only when Itens is not null. With an empty list, every sum
            // is zero, so ValorBruto and ValorLiquido must also be zero.
            if (ordemDTO.Itens != null)
            {
                // Example: items with price 10 and quantity 3 (discount 2, apportioned discount 1)
                // and price 5 and quantity 2 (no discounts) give a gross of 30 + 10 = 40 and a net
                // of 40 - 2 - 1 = 37.
                var totalBruto = ordemDTO.Itens.Sum(i => i.PrecoUnitario * i.Quantidade);
                var totalDesconto = ordemDTO.Itens.Sum(i => i.ValorDoDesconto);
                var totalRateioDesconto = ordemDTO.Itens.Sum(i => i.ValorRateioDesconto);
                var totalLiquido = totalBruto - totalDesconto - totalRateioDesconto;
                if (ordemDTO.ValorBruto != totalBruto)
                {
                    erros.Add("Valor bruto da ordem de compra não confere com a soma dos itens!");
                }
                if (ordemDTO.ValorLiquido != totalLiquido)
                {
                    erros.Add("Valor líquido da ordem de compra não confere com a soma dos itens!");
                }
                // The order-level ValorDoDesconto is compared only with the sum of the items'
                // ValorRateioDesconto. The items' own ValorDoDesconto values are not part of this
                // comparison.
                if (ordemDTO.ValorDoDesconto != ordemDTO.Itens.Sum(i => i.ValorRateioDesconto))
                {
                    erros.Add("Valor do rateio do desconto da ordem de compra não confere com a soma dos itens!");
                }
            }
            // Each address is optional. The third argument only names the address in the messages,
            // so the same rules apply to delivery, billing and invoicing.
            validaEndereco(ordemDTO.EnderecoDeEntrega, "entrega");
            validaEndereco(ordemDTO.EnderecoDeCobranca, "cobrança");
            validaEndereco(ordemDTO.EnderecoDeFaturamento, "faturamento");
        }

        /// <summary>
        /// Appends one message for each field that breaks its limit, so one address can produce
        /// several messages. Blank fields are skipped, which makes every field optional here.
        /// </summary>
        private void validaEndereco(OrdemDeCompraIntegracaoRequestDTO.EnderecoDTO endereco, string tipoEndereco)
        {
            if (endereco == null)
            {
                return;
            }
            if (!String.IsNullOrWhiteSpace(endereco.Logradouro) && endereco.Logradouro.Length > 60)
            {
                erros.Add("Logradouro do endereço de " + tipoEndereco + " excede o limite de 60 caracteres!");
            }
            if (!String.IsNullOrWhiteSpace(endereco.Numero) && endereco.Numero.Length > 10)
            {
                erros.Add("Número do endereço de " + tipoEndereco + " excede o limite de 10 caracteres!");
            }
            if (!String.IsNullOrWhiteSpace(endereco.Complemento) && endereco.Complemento.Length > 40)
            {
                erros.Add("Complemento do endereço de " + tipoEndereco + " excede o limite de 40 caracteres!");
            }
            if (!String.IsNullOrWhiteSpace(endereco.Bairro) && endereco.Bairro.Length > 40)
            {
                erros.Add("Bairro do endereço de " + tipoEndereco + " excede o limite de 40 caracteres!");
            }
            if (!String.IsNullOrWhiteSpace(endereco.Cidade) && endereco.Cidade.Length > 40)
            {
                erros.Add("Cidade do endereço de " + tipoEndereco + " excede o limite de 40 caracteres!");
            }
            // When present, the state must be exactly two characters long. Both shorter and longer
            // values fail.
            if (!String.IsNullOrWhiteSpace(endereco.Estado) && endereco.Estado.Length != 2)
            {
                erros.Add("Estado do endereço de " + tipoEndereco + " deve ter 2 caracteres!");
            }
            // The CEP format is judged entirely by ValidadorDeCep.Valida. Blank CEPs are not
            // checked.
            if (!String.IsNullOrWhiteSpace(endereco.Cep) && !ValidadorDeCep.Valida(endereco.Cep))
            {
                erros.Add("CEP do endereço de " + tipoEndereco + " não é válido!");
            }
        }

        /// <summary>
        /// Checks each item by its 1-based position. It combines repository lookups, system
        /// parameters and the requisitions loaded before the loop, and adds a separate message for
        /// each failing rule.
        /// </summary>
        private void validaItens()
        {
            // An empty or missing list is reported but does not stop the method. The fallback
            // below lets the rest run over zero items.
            if (ordemDTO.Itens == null || !ordemDTO.Itens.Any())
            {
                erros.Add("Nenhum produto/serviço informado!");
            }
            var itens = ordemDTO.Itens ?? new List<OrdemDeCompraIntegracaoRequestDTO.ItemDTO>();
            // Gathers the distinct requisition item ids from the origins of all items. A null
            // Origens counts as empty, so each item may or may not point to requisitions.
            var idsDeItensDeRequisicao = itens
                .SelectMany(item => item.Origens ?? new List<OrdemDeCompraIntegracaoRequestDTO.OrigemDTO>(), (item, origem) => origem.IdItemDeRequisicao)
                .Distinct();
            var idsItensDeRequisicoes = idsDeItensDeRequisicao.ToList();
            // Skips the repository call when no origin is present. Otherwise it fetches the
            // requisitions that contain any of the gathered item ids.
            var requisicoes = !idsItensDeRequisicoes.Any()
                ? new List<RequisicaoDeCompraBO>()
                : repositorio.RequisicoesDeCompras.ListaRequisicoesContendo(idsItensDeRequisicoes);
            // ToDictionary throws ArgumentException if two fetched requisitions share an Id. Each
            // Id must be unique in the result.
            var requisicoesDict = requisicoes.ToDictionary(r => r.Id);
            // Keeps only the requisition items whose ids were asked for, because a fetched
            // requisition may contain other items. They are keyed by item id for the lookups
            // inside the loop.
            var itensRequisicoes = requisicoes
                .SelectMany(r => r.Itens, (r, ri) => new { r, ri })
                .Where(a => idsItensDeRequisicoes.Contains(a.ri.Id))
                .Select(a => a.ri)
                .ToDictionary(ri => ri.Id);
            var index = 0;
            foreach (var item in itens)
            {
                // The index is incremented before use, so messages number the items from 1 in list
                // order.
                index++;
                // Without a stock code, the system parameter decides. When the parameter forbids
                // it, this is an error. When it allows it, a product name of at most 100
                // characters is required instead.
                if (item.IdItemDeEstoque == null)
                {
                    if (!repositorio.ParametrosDeSistema.ValorDeParametroAsBool("PERMITIR_ORDENS_DE_COMPRA_SEM_CODIGO_ITEM"))
                    {
                        erros.Add("Código do item de estoque não informado para o item " + index + "!");
                    }
                    else if (item.NomeDoProduto == null)
                    {
                        erros.Add("Nome do produto não informado para o item " + index + "!");
                    }
                    else if (item.NomeDoProduto.Length > 100)
                    {
                        erros.Add("Nome do produto do item " + index + " excede o limite de 100 caracteres!");
                    }
                }
                else
                {
                    var itemDeEstoque = repositorio.ItensDeEstoque.Consulta((int)item.IdItemDeEstoque);
                    if (itemDeEstoque == null)
                    {
                        erros.Add("Item de estoque não encontrado para o item " + index + "!");
                    }
                    else if (!itemDeEstoque.Ativo)
                    {
                        erros.Add("Item de estoque inativo para o item " + index + "!");
                    }
                }
                // Only agricultural service orders require both a culture and an agricultural
                // operation on each item, and each missing one gets its own message.
                if (ordemDTO.TipoDeOrdem == "Serviços agrícolas")
                {
                    if (item.IdCultura == null)
                    {
                        erros.Add("Cultura não informada para o item " + index + "!");
                    }
                    if (item.IdOperacaoAgricola == null)
                    {
                        erros.Add("Operação agrícola não informada para o item " + index + "!");
                    }
                }
                // Zero stands for a unit of measure that was not informed.
                if (item.IdUnidadeDeMedida == 0)
                {
                    erros.Add("Unidade de medida não informada para o item " + index + "!");
                }
                else
                {
                    var unidadeDeMedida = repositorio.UnidadesDeMedida.ConsultaUnidade(item.IdUnidadeDeMedida);
                    if (unidadeDeMedida == null)
                    {
                        erros.Add("Unidade de medida não encontrada para o item " + index + "!");
                    }
                    else
                    {
                        // When the loaded unit has no repository, it receives this validator's
                        // repository before IsAtiva and IsCompativel are read.
                        unidadeDeMedida.Repositorio = unidadeDeMedida.Repositorio ?? repositorio;
                        if (!unidadeDeMedida.IsAtiva)
                        {
                            erros.Add("Unidade de medida inativa para o item " + index + "!");
                        }
                        else if (repositorio.ItensDeEstoque.Consulta(item.IdItemDeEstoque ?? 0)?.Unidade is var unidadeDoItem && unidadeDoItem != null && !unidadeDeMedida.IsCompativel(unidadeDoItem.Id))
                        {
                            erros.Add("Unidade de medida incompatível para o item " + index + "!");
                        }
                    }
                }
                // Quantity and unit price must each be strictly positive. Zero is treated as not
                // informed.
                if (item.Quantidade <= 0)
                {
                    erros.Add("Quantidade não informada para o item " + index + "!");
                }
                if (item.PrecoUnitario <= 0)
                {
                    erros.Add("Preço unitário não informado para o item " + index + "!");
                }
                // A destination is first checked against the fixed list. Any valid destination
                // other than "Estoque" is then accepted only on orders of type "Compra".
                if (item.Destino == null)
                {
                    erros.Add("Destino não informado para o item " + index + "!");
                }
                else if (!Constants.DestinosDeCompras.Destinos.Contains(item.Destino))
                {
                    erros.Add("Destino inválido para o item " + index + "!");
                }
                else if (item.Destino != "Estoque" && ordemDTO.TipoDeOrdem != "Compra")
                {
                    erros.Add("Destino incompatível com o tipo de ordem para o item " + index + "!");
                }
                // Example: a quantity of 2.5 at a price of 4 must carry a ValorBruto of 10. With a
                // discount of 1 and an apportioned discount of 0.5, ValorLiquido must be 8.5. The
                // comparison is exact equality.
                var totalBruto = item.Quantidade * item.PrecoUnitario;
                if (item.ValorBruto != totalBruto)
                {
                    erros.Add("Valor bruto do item " + index + " não confere com a quantidade e o preço unitário!");
                }
                var totalLiquido = totalBruto - item.ValorDoDesconto - item.ValorRateioDesconto;
                if (item.ValorLiquido != totalLiquido)
                {
                    erros.Add("Valor líquido do item " + index + " não confere com o valor bruto e os descontos!");
                }
                // Both fixed-asset maintenance destinations require an asset item that exists, is
                // active and belongs to a permitted company. This runs even if the destination
                // check above already failed for the order type.
                if (item.Destino == "Manutenção preventiva de ativo fixo" || item.Destino == "Manutenção corretiva de ativo fixo")
                {
                    if (item.IdItemDeImobilizado == null)
                    {
                        erros.Add("Item de imobilizado não informado para o item " + index + "!");
                    }
                    else
                    {
                        var itemDeImobilizado = repositorio.ItensDoImobilizado.Consulta((int)item.IdItemDeImobilizado);
                        if (itemDeImobilizado == null)
                        {
                            erros.Add("Item de imobilizado não encontrado para o item " + index + "!");
                        }
                        else if (!itemDeImobilizado.Ativo)
                        {
                            erros.Add("Item de imobilizado inativo para o item " + index + "!");
                        }
                        else if (!repositorio.Empresas.ListaIdsDasEmpresasPermitidas().Contains(itemDeImobilizado.IdEmpresa))
                        {
                            erros.Add("Item de imobilizado pertence a uma empresa não permitida para o item " + index + "!");
                        }
                    }
                }
                // Each origin is checked on its own against the requisitions loaded before the
                // loop, so one item with several origins can produce repeated messages.
                if (item.Origens != null && item.Origens.Any())
                {
                    foreach (var origem in item.Origens)
                    {
                        RequisicaoDeCompraBO.Item itemRequisicao;
                        // TryGetValue leaves itemRequisicao null when the id is missing. That
                        // covers ids whose requisition was not returned by the repository.
                        itensRequisicoes.TryGetValue(origem.IdItemDeRequisicao, out itemRequisicao);
                        if (itemRequisicao == null)
                        {
                            erros.Add("Requisição de compra não encontrada para o item " + index + "!");
                        }
                        else
                        {
                            // The stock codes are compared as nullable values. An item without a
                            // stock code matches only a requisition item that also has none.
                            if (item.IdItemDeEstoque != itemRequisicao.IdItemDeEstoque)
                            {
                                erros.Add("Produto/serviço não corresponde à requisição de compra para o item " + index + "!");
                            }
                            RequisicaoDeCompraBO requisicaoDeCompra;
                            // The parent requisition's state is checked only when it is among
                            // those loaded. A cancelled requisition is reported before an
                            // unapproved one, and only one of the two messages is added.
                            requisicoesDict.TryGetValue(itemRequisicao.IdRequisicaoDeCompra, out requisicaoDeCompra);
                            if (requisicaoDeCompra != null)
                            {
                                if (requisicaoDeCompra.IsCancelada)
                                {
                                    erros.Add("Requisição de compra cancelada para o item " + index);
                                }
                                else if (!requisicaoDeCompra.IsAprovada)
                                {
                                    erros.Add("Requisição de compra não aprovada para o item " + index);
                                }
                                // Each origin's requisition quantity must cover the whole item
                                // quantity on its own. For an item of 10 with origins of 6 and 8,
                                // both origins fail and two messages are added.
                                if (itemRequisicao.Quantidade < item.Quantidade)
                                {
                                    erros.Add("Requisição de compra insuficiente para o item " + index);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks the count, the values, the reference months, the due dates, the order of the due
        /// dates and the total of the installments. Messages identify an installment by its
        /// NumeroParcela, not by its position.
        /// </summary>
        private void validaParcelas()
        {
            // This is the only check that throws. ValidaOrdem then exits, and the caller receives
            // the exception instead of the error list.
            if (ordemDTO.Parcelas == null || !ordemDTO.Parcelas.Any())
            {
                throw new System.Exception("Parcelas não informadas!");
            }
            // The limit comes from a system parameter. Sending more installments than the limit
            // adds one message, and every installment is still checked.
            var numeroMaximo = repositorio.ParametrosDeSistema.ValorDeParametroAsInt("NUMERO_MAXIMO_DE_PARCELAS");
            if (ordemDTO.Parcelas.Count > numeroMaximo)
            {
                erros.Add(string.Format("O número máximo de parcelas é {0}!", numeroMaximo));
            }
            foreach (var parcela in ordemDTO.Parcelas)
            {
                if (parcela.Valor <= 0)
                {
                    erros.Add(string.Format("Valor não informado para a parcela {0}!", parcela.NumeroParcela));
                }
                // Only recurring service orders require a reference month in each installment,
                // given as six digits in yyyyMM form.
                if (ordemDTO.TipoDeOrdem == "Serviços recorrentes")
                {
                    if (string.IsNullOrWhiteSpace(parcela.MesDeReferencia))
                    {
                        erros.Add(string.Format("Mês de referência não informado para a parcela {0}!", parcela.NumeroParcela));
                    }
                    else if (parcela.MesDeReferencia.Length != 6 || !parcela.MesDeReferencia.IsNumeric())
                    {
                        erros.Add(string.Format("Mês de referência inválido para a parcela {0}!", parcela.NumeroParcela));
                    }
                    else
                    {
                        // Left(4) gives the year and Right(2) gives the month. A value ending in
                        // 13 passes the length and digit checks but fails the month range, and the
                        // year must lie within the SqlDateTime year range.
                        var ano = parcela.MesDeReferencia.Left(4).ToInt();
                        var mes = parcela.MesDeReferencia.Right(2).ToInt();
                        if (ano < System.Data.SqlTypes.SqlDateTime.MinValue.Value.Year || ano > System.Data.SqlTypes.SqlDateTime.MaxValue.Value.Year)
                        {
                            erros.Add(string.Format("Ano do mês de referência inválido para a parcela {0}!", parcela.NumeroParcela));
                        }
                        else if (mes < 1 || mes > 12)
                        {
                            erros.Add(string.Format("Mês do mês de referência inválido para a parcela {0}!", parcela.NumeroParcela));
                        }
                    }
                }
                var vencimento = parcela.DataVencimento.ToDateTime();
                if (vencimento == null)
                {
                    erros.Add(string.Format("Vencimento da parcela {0} não informado!", parcela.NumeroParcela));
                }
                else if (vencimento.Value <= System.Data.SqlTypes.SqlDateTime.MinValue.Value || vencimento.Value >= System.Data.SqlTypes.SqlDateTime.MaxValue.Value)
                {
                    erros.Add(string.Format("Vencimento da parcela {0} inválido!", parcela.NumeroParcela));
                }
            }
            // Compares neighbours by their position in the list, not by NumeroParcela. Pairs with
            // a missing date are skipped, and the loop stops at the first inversion, so at most
            // one message is added.
            for (var i = 1; i < ordemDTO.Parcelas.Count; i++)
            {
                var vencimento = ordemDTO.Parcelas[i].DataVencimento.ToDateTime();
                var vencimentoAnterior = ordemDTO.Parcelas[i - 1].DataVencimento.ToDateTime();
                if (vencimento != null && vencimentoAnterior != null && vencimento < vencimentoAnterior)
                {
                    erros.Add("Os vencimentos das parcelas estão fora da ordem cronológica!");
                    break;
                }
            }
            // The installments must add up exactly to the order's ValorLiquido. For example, 50 +
            // 50 against a net value of 99 fails.
            if (ordemDTO.Parcelas.Sum(c => c.Valor) != ordemDTO.ValorLiquido)
            {
                erros.Add("O valor total das parcelas difere do valor da ordem!");
            }
        }
    }
}
