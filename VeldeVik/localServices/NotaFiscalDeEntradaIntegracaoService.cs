/*
 * Validates and then saves an incoming purchase invoice received as a request DTO. ValidaNota
 * gathers readable error messages into one list and returns them. It checks the header fields,
 * then each item, the withholdings and the covered receipts. The per-item checks are local
 * functions that share that list and the DTO. SalvaNota does not call ValidaNota. It maps the DTO
 * onto a NotaFiscalDeCompraBO and writes it in stages, most ending in SubmitChanges: the note,
 * covered receipts, stock items, stock movements and balances, accounting and IRPF entries,
 * withholding payables, payable waivers, order deliveries, service measurements, the debit-note
 * link and supplier product equivalences. Some of these stages read DTO fields without null
 * checks, such as the item list. The two private helpers find an order item for a note item and
 * convert a quantity between units of measure.
 */
using Constants.VO;
using DataTransfer.DTO;
using Domain.Compras;
using Domain.ContabilidadeGerencial;
using Domain.Financeiro;
using Domain.interfaces;
using Domain.IRPF;
using Domain.Administracao;
using Domain.Estoques;
using Domain.Imobilizado;
using Domain.Servicos;
using Domain.Vendas;
using DataAccess.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Cache;
using Infra.TypeExtension;
using Constants.Constants;
using System.Data.SqlTypes;
using BusinessObjects.service;
using System.Text;

namespace VeldeVik.localServices
{
    /// <summary>
    /// Its only state is the repository passed in. Every lookup and save in both public methods
    /// goes through it, so each SubmitChanges in SalvaNota commits whatever that repository is
    /// tracking at that point.
    /// </summary>
    public class NotaFiscalDeEntradaIntegracaoService
    {
        private readonly IRepositorio repositorio;

        /// <summary>
        /// The repository is stored as given, with no null check, so a null argument fails only on
        /// first use inside one of the methods.
        /// </summary>
        public NotaFiscalDeEntradaIntegracaoService(IRepositorio repositorio)
        {
            this.repositorio = repositorio;
        }

        /// <summary>
        /// Bad input is reported as messages, not as exceptions. Each check appends to erros and
        /// moves on, so one request can produce many messages and an empty list means every check
        /// passed. Some checks look rows up through the repository, and a few run only when another
        /// check passed first, such as the duplicate-note lookups that need a valid supplier.
        /// </summary>
        public List<string> ValidaNota(NotaFiscalDeEntradaIntegracaoRequestDTO notaDTO)
        {
            // This one list is also written by every local function declared after the return,
            // through the closure. The order of messages follows the order in which the checks
            // run.
            List<string> erros = new List<string>();

            #region Valida cabeçalho

            #region Empresa

            // Ids of zero or less are rejected without touching the repository; only a positive id
            // is looked up.
            if (notaDTO.IdEmpresa <= 0)
            {
                erros.Add("Id da empresa inválido");
            }
            else
            {
                if (repositorio.Empresas.ConsultaEmpresa(notaDTO.IdEmpresa) == null)
                {
                    erros.Add("Empresa não encontrada");
                }
            }

            #endregion

            #region Inscrição estadual do destinatário

            // The state registration is optional. When present, it must exist, be active and have
            // the same company id as the note. The three conditions are checked in that order and
            // only the first failing one is reported.
            if (notaDTO.IdInscricaoEstadual != null)
            {
                if (notaDTO.IdInscricaoEstadual <= 0)
                {
                    erros.Add("Id da inscrição estadual do destinatário inválida");
                }
                else
                {
                    InscricaoEstadualBO inscricaoEstadual = repositorio.InscricoesEstaduais.Consulta((int)notaDTO.IdInscricaoEstadual);

                    if (inscricaoEstadual == null)
                    {
                        erros.Add("Inscrição estadual do destinatárionão encontrada");
                    }
                    else if (!inscricaoEstadual.Ativa)
                    {
                        erros.Add("A inscrição estadual do destinatário não está ativa");
                    }
                    else if (inscricaoEstadual.IdEmpresa != notaDTO.IdEmpresa)
                    {
                        erros.Add("A inscrição estadual do destinatário não pertence à empresa informada");
                    }
                }
            }

            #endregion

            #region Unidade de negócio

            // The business unit is only required, and must be a root unit, when titles are
            // classified by business unit.
            if (repositorio.ParametrosDeSistema.ValorDeParametroAsBool("CLASSIFICAR_TITULOS_POR_UNIDADE_DE_NEGOCIO"))
            {
                if (notaDTO.IdUnidadeDeNegocio == null || notaDTO.IdUnidadeDeNegocio <= 0)
                {
                    erros.Add("Id da unidade de negócio inválida");
                }
                else
                {
                    // The cast is safe here because the branch above already rejected a null id.
                    UnidadeDeNegocioBO unidadeDeNegocio = repositorio.UnidadesDeNegocio.ConsultaUnidade((int)notaDTO.IdUnidadeDeNegocio);

                    if (unidadeDeNegocio == null)
                    {
                        erros.Add("Unidade de negócio não encontrada");
                    }
                    else if (!unidadeDeNegocio.Ativa)
                    {
                        erros.Add("A unidade de negócio não está ativa");
                    }
                    else if (unidadeDeNegocio.IdUnidadeMae != null)
                    {
                        erros.Add("A unidade de negócio não é uma unidade raiz");
                    }
                }
            }

            #endregion

            #region Fornecedor

            // Set to true only when the supplier exists, is active and is flagged as a supplier.
            // Both duplicate-note lookups further down use this flag.
            bool fornecedorValido = false;


            if (notaDTO.IdFornecedor <= 0)
            {
                erros.Add("Id do fornecedor inválido");
            }
            else
            {
                // The same lookup also returns customers, which is why IsFornecedor is checked
                // separately after existence and Ativo.
                var fornecedor = repositorio.ClientesFornecedores.Consulta(notaDTO.IdFornecedor);
                if (fornecedor == null)
                {
                    erros.Add("Fornecedor não encontrado");
                }
                else if (!fornecedor.Ativo)
                {
                    erros.Add("O fornecedor não está ativo");
                }
                else if (!fornecedor.IsFornecedor)
                {
                    erros.Add("O id informado não pertence a um fornecedor");
                }
                else
                {
                    fornecedorValido = true;
                }
            }

            #endregion

            #region Pesagem

            // The weighing is optional. When present, it must be found, not cancelled, closed, not
            // an expedition and not a standalone weighing, tested in that order. Only a weighing
            // that passes all of these reaches the item and weight checks.
            if (notaDTO.IdPesagem != null)
            {
                if (notaDTO.IdPesagem <= 0)
                {
                    erros.Add("Id da pesagem inválido");
                }
                else
                {
                    var pesagem = repositorio.Pesagens.ConsultaPesagem((int)notaDTO.IdPesagem);

                    if (pesagem == null)
                    {
                        erros.Add("Pesagem não encontrada");
                    }
                    else if (pesagem.IsCancelada)
                    {
                        erros.Add("A pesagem está cancelada");
                    }
                    else if (!pesagem.IsEncerrada)
                    {
                        erros.Add("A pesagem ainda não está encerrada");
                    }
                    else if (pesagem.IsExpedicao)
                    {
                        erros.Add("A pesagem está vinculada a uma expedição e não pode ser utilizada para entrada de nota fiscal");
                    }
                    else if (pesagem.IsPesagemAvulsa)
                    {
                        erros.Add("A pesagem é avulsa e não pode ser utilizada para entrada de nota fiscal");
                    }
                    else
                    {
                        // Validação de limite restante
                        if(pesagem.IdItemDeEstoque != null && notaDTO.Itens != null && notaDTO.Itens.Any(i => i.ProdutoOuServico?.IdItemDeEstoque != null && i.ProdutoOuServico.IdItemDeEstoque != pesagem.IdItemDeEstoque))
                        {
                            // Only note items that name a stock item are compared, and a weighing
                            // without a stock item skips the test entirely. Example: weighing item
                            // 7 with note items naming 7 and 9 reports this, while items naming 7
                            // and none pass.
                            erros.Add("O item de estoque da pesagem não corresponde aos itens da nota");
                        }
                        else if (pesagem.PesoLiquido != null && pesagem.PesoLiquido < pesagem.PesoVinculadoEntrada + (notaDTO.Itens?.Sum(i => (i.ProdutoOuServico?.Quantidade ?? 0)) ?? 0))
                        {
                            // The remaining capacity is net weight minus what earlier entries
                            // already tied to this weighing. The note's quantities are summed over
                            // all items, with a missing product counting as 0. Example: net 10000,
                            // already linked 8000, items 1500 and 600 give 8000 + 2100 = 10100,
                            // which exceeds 10000 and reports this.
                            erros.Add("O peso líquido da pesagem é insuficiente para os itens da nota");
                        }
                    }
                }
            }

            #endregion

            #region Ano Agrícola

            // The agricultural year is mandatory: it must be a positive id, exist and be active.
            if (notaDTO.IdAnoAgricola <= 0)
            {
                erros.Add("Id do anoAgricola inválido");
            }
            else
            {
                // Only existence and Ativo are checked; the issue and entry dates are not compared
                // with the year.
                AnoAgricolaBO anoAgricola = repositorio.AnosAgricolas.ConsultaAno(notaDTO.IdAnoAgricola);

                if (anoAgricola == null)
                {
                    erros.Add("Ano agrícola não encontrado");
                }
                else if (!anoAgricola.Ativo)
                {
                    erros.Add("O ano agrícola não está ativo");
                }
            }

            #endregion

            #region Tipo de entrada

            // The id must match one of TipoDeEntradaVO.Tipos. ValidaOrdemDeCompraDoItem and
            // ValidaCuponsAAcobertar read this same id again, and an unknown id makes the order
            // checks return early.
            if (!TipoDeEntradaVO.Tipos.Select(t => t.Id).Contains(notaDTO.IdTipoDeEntrada))
            {
                erros.Add("Tipo de entrada inválido");
            }

            #endregion

            #region Data de emissão

            // The second check keeps dates inside the range SQL Server datetime can store, since
            // DateTime's own range is wider.
            if (notaDTO.DataDeEmissao <= DateTime.MinValue || notaDTO.DataDeEmissao >= DateTime.MaxValue)
            {
                erros.Add("Data de emissão inválida");
            }
            else if (notaDTO.DataDeEmissao <= SqlDateTime.MinValue.Value || notaDTO.DataDeEmissao >= SqlDateTime.MaxValue.Value)
            {
                erros.Add("Data de emissão inválida");
            }

            #endregion

            #region Data de entrada

            // This uses the same two-stage range check as the issue date. The entry date is also
            // the date at which ValidaPartidaContabil checks rural property exploitation.
            if (notaDTO.DataDeEntrada <= DateTime.MinValue || notaDTO.DataDeEntrada >= DateTime.MaxValue)
            {
                erros.Add("Data de entrada inválida");
            }
            else if (notaDTO.DataDeEntrada <= SqlDateTime.MinValue.Value || notaDTO.DataDeEntrada >= SqlDateTime.MaxValue.Value)
            {
                erros.Add("Data de entrada inválida");
            }

            #endregion

            #region Data de vencimento

            // The due date is optional and checked only when present, with the same two ranges as
            // the other dates.
            if (notaDTO.DataDeVencimento != null)
            {
                if (notaDTO.DataDeVencimento <= DateTime.MinValue || notaDTO.DataDeVencimento >= DateTime.MaxValue)
                {
                    erros.Add("DataDeVencimento inválida");
                }
                else if (notaDTO.DataDeVencimento.Value <= SqlDateTime.MinValue.Value || notaDTO.DataDeVencimento.Value >= SqlDateTime.MaxValue.Value)
                {
                    erros.Add("DataDeVencimento inválida");
                }
            }

            #endregion

            #region Número e série da nota

            // Set only for a positive number. Together with the series and supplier flags, it
            // gates both duplicate lookups below.
            bool numeroDaNotaValido = false;

            if (notaDTO.NumeroNotaFiscal <= 0)
            {
                erros.Add("Número da nota inválido");
            }
            else
            {
                numeroDaNotaValido = true;
            }

            // The series must be non-blank and at most 10 characters. Whitespace inside it is not
            // trimmed before the length is counted.
            bool serieDaNotaValido = false;

            if (string.IsNullOrWhiteSpace(notaDTO.SerieNotaFiscal))
            {
                erros.Add("Série da nota não informada");
            }
            else if (notaDTO.SerieNotaFiscal.Length > 10)
            {
                erros.Add("Série da nota fiscal excede o comprimento máximo de 10 caracteres");
            }
            else
            {
                serieDaNotaValido = true;
            }

            // The duplicate lookup runs only when number, series and supplier are all valid,
            // avoiding queries with ids already reported as wrong.
            if (numeroDaNotaValido && serieDaNotaValido && fornecedorValido)
            {
                // The lookup key is supplier, number and series, so the same number and series
                // from a different supplier is not reported.
                if (repositorio.NotasFiscaisDeCompra.ConsultaNota(notaDTO.IdFornecedor, notaDTO.NumeroNotaFiscal, notaDTO.SerieNotaFiscal) != null)
                {
                    erros.Add("Já existe uma nota com o mesmo número e série para este fornecedor");
                }
            }

            #endregion

            #region Chave de acesso

            // The access key is optional. The length and digit checks run independently, so a
            // short non-numeric key gets both messages.
            if (!string.IsNullOrWhiteSpace(notaDTO.ChaveDeAcesso))
            {
                if (notaDTO.ChaveDeAcesso.Length != 44)
                {
                    erros.Add("Chave de acesso com comprimento diferente de 44 dígitos");
                }

                if (!notaDTO.ChaveDeAcesso.IsNumeric())
                {
                    erros.Add("Chave de acesso não numérica");
                }
            }

            #endregion

            #region Valida existência de nota com mesma chave de acesso e fornecedor

            // Reuses the number/series/supplier gate even though the lookup is by access key; it
            // runs even when the key is blank or failed the length check.
            if (numeroDaNotaValido && serieDaNotaValido && fornecedorValido)
            {
                if (repositorio.NotasFiscaisDeCompra.ConsultaNota(notaDTO.IdFornecedor, notaDTO.ChaveDeAcesso) != null)
                {
                    erros.Add("Já existe uma nota com a mesma chave de acesso para este fornecedor");
                }
            }

            #endregion

            #region Natureza da operação

            // Nature of operation is optional and only its length, up to 60 characters, is
            // limited.
            if (!string.IsNullOrWhiteSpace(notaDTO.NaturezaDaOperacao) && notaDTO.NaturezaDaOperacao.Length > 60)
            {
                erros.Add("Matureza da operação excede o comprimento máximo de 60 caracteres");
            }

            #endregion

            #region Validação de UF destino e origem

            // Each state abbreviation is optional. Any length other than two fails before the
            // lookup, and a two-character value must exist in UnidadesDaFederacao.
            if (!string.IsNullOrWhiteSpace(notaDTO.SiglaDoEstadoDeOrigem))
            {
                // Apenas 2 caracteres
                if (notaDTO.SiglaDoEstadoDeOrigem.Length != 2)
                {
                    erros.Add("Comprimento da sigla do estado de origem diferente de 2 caracteres");
                }
                else
                {
                    var unidadeDaFederacao = repositorio.UnidadesDaFederacao.ConsultaUnidade(notaDTO.SiglaDoEstadoDeOrigem);

                    if (unidadeDaFederacao == null)
                    {
                        erros.Add("Estado de origem inválido");
                    }
                }
            }

            // The destination state follows the same optional, length-then-lookup rule as the
            // origin state.
            if (!string.IsNullOrWhiteSpace(notaDTO.SiglaDoEstadoDeDestino))
            {
                // Apenas 2 caracteres
                if (notaDTO.SiglaDoEstadoDeDestino.Length != 2)
                {
                    erros.Add("Comprimento da sigla do estado de destino diferente de 2 caracteres");
                }
                else
                {
                    var unidadeDaFederacao = repositorio.UnidadesDaFederacao.ConsultaUnidade(notaDTO.SiglaDoEstadoDeDestino);

                    if (unidadeDaFederacao == null)
                    {
                        erros.Add("Estado de destino inválido");
                    }
                }
            }

            #endregion

            #region Tipo de operação

            // When given, the operation type must equal one of the two literals exactly, including
            // case and the accent in SAÍDA.
            if (!string.IsNullOrWhiteSpace(notaDTO.TipoDeOperacao) && notaDTO.TipoDeOperacao != "ENTRADA" && notaDTO.TipoDeOperacao != "SAÍDA")
            {
                erros.Add("Tipo de operação deve ser ENTRADA ou SAÍDA");
            }

            #endregion

            #region Validação de totais

            // Only the signs of the header totals are checked here. They are not compared with the
            // sums of the item values.
            if (notaDTO.ValorTotalDosProdutos <= 0)
            {
                erros.Add("Valor total dos produtos deve ser maior que zero");
            }

            // A discount of zero is accepted; only negative values are rejected.
            if (notaDTO.ValorDoDesconto < 0)
            {
                erros.Add("Valor do desconto não pode ser negativo");
            }

            if (notaDTO.ValorLiquido <= 0)
            {
                erros.Add("Valor líquido deve ser maior que zero");
            }

            #endregion

            #region Código doc fiscal ICMS

            // A code longer than three characters is reported by its length alone. Otherwise,
            // blank included, it must equal the Codigo of some entry in
            // DocumentoFiscalIcmsVO.Documentos().
            if (!string.IsNullOrWhiteSpace(notaDTO.CodigoDocumentoFiscalIcms) && notaDTO.CodigoDocumentoFiscalIcms.Length > 3)
            {
                erros.Add("Código do documento fiscal excede o limite de 3 caracteres");
            }
            else if (!DocumentoFiscalIcmsVO.Documentos().Any(d => d.Codigo == notaDTO.CodigoDocumentoFiscalIcms))
            {
                erros.Add("Código do documento fiscal não encontrado");
            }

            #endregion

            #endregion

            #region Valida itens

            #region Validação de presença

            // Null and empty item lists get the same message. The per-item loop below is then
            // skipped.
            if (notaDTO.Itens == null || !notaDTO.Itens.Any())
            {
                erros.Add("A nota fiscal deve conter ao menos um item");
            }

            #endregion

            // Item numbers in messages are 1-based positions in notaDTO.Itens. The partida numbers
            // inside each item are counted separately.
            int numeroDoItem = 0;

            if (notaDTO.Itens != null && notaDTO.Itens.Any())
            {
                foreach (var itemDTO in notaDTO.Itens)
                {
                    numeroDoItem++;

                    #region Destino

                    // The destination must be one of DestinosDeCompras.Destinos. Later checks
                    // compare it with literal strings such as "Estoque".
                    if (string.IsNullOrWhiteSpace(itemDTO.Destino))
                    {
                        erros.Add($"Destino do item {numeroDoItem} não informado");
                    }
                    else if (!Constants.Constants.DestinosDeCompras.Destinos.Contains(itemDTO.Destino))
                    {
                        erros.Add($"Destino do item {numeroDoItem} inválido: {itemDTO.Destino}");
                    }

                    #endregion

                    #region Local de armazenagem

                    // Only the "Estoque" destination requires a storage location. For other
                    // destinations, a location id is neither required nor looked up.
                    if (itemDTO.Destino == "Estoque")
                    {
                        if (itemDTO.IdLocalDeArmazenagem == null)
                        {
                            erros.Add($"Local de armazenagem do item {numeroDoItem} não informado");
                        }
                        else
                        {
                            var local = repositorio.LocaisDeArmazenagem.ConsultaLocal((int)itemDTO.IdLocalDeArmazenagem);

                            if (local == null)
                            {
                                erros.Add($"Local de armazenagem do item {numeroDoItem} não encontrado");
                            }
                                
                        }
                    }

                    #endregion

                    // Each item runs through all of these checks in sequence, and none stops the
                    // others. One faulty item can therefore add messages from several of them.
                    ValidaProduto(itemDTO, numeroDoItem);

                    ValidaManutencaoDeImobilizado(itemDTO, numeroDoItem);

                    ValidaOrdemDeCompraDoItem(itemDTO, numeroDoItem);

                    // ICMS, PIS and COFINS each pass their own list of valid CST codes. IPI is not
                    // validated as a tax block, though ValidaProduto adds its value into the
                    // item's net value.
                    ValidaTributos(itemDTO.Icms, CstIcmsVO.Codigos(), "ICMS", numeroDoItem);

                    ValidaTributoST(itemDTO.IcmsSt, "ICMS ST", numeroDoItem);

                    ValidaTributos(itemDTO.Pis, CstPisVO.Codigos(), "PIS", numeroDoItem);

                    ValidaTributoST(itemDTO.PisSt, "PIS ST", numeroDoItem);

                    ValidaTributos(itemDTO.Cofins, CstCofinsVO.Codigos(), "COFINS", numeroDoItem);

                    ValidaTributoST(itemDTO.CofinsSt, "COFINS ST", numeroDoItem);

                    // Entry lines in Debitos are optional and numbered from 1, restarting for
                    // every item.
                    int numeroDaPartida = 0;

                    if (itemDTO.Debitos != null && itemDTO.Debitos.Any())
                    {
                        foreach (var partida in itemDTO.Debitos)
                        {
                            numeroDaPartida++;

                            ValidaPartidaContabil(partida, numeroDoItem, numeroDaPartida);
                        }
                    }
                }
            }

            #endregion

            #region Retenções

            // Withholdings are validated once per note, after all items.
            ValidaRetencoes(notaDTO.Retencoes);

            #endregion

            // Receives the id list from the DTO, but whether it is checked at all depends on the
            // entry type.
            ValidaCuponsAAcobertar(notaDTO.IdsCuponsFiscaisAcobertados);

            // The local functions below come after this return but are still called above, because
            // C# local functions can be used anywhere in their enclosing method.
            return erros;

            #region Validação do produto ou serviço

            // Checks the product block of one item: stock item, description, unit and its
            // compatibility with the stock unit, lot, quality report, quantities, the derived
            // values and the fiscal codes. The stock item it loads is held in a local so that the
            // unit check further down can compare against it.
            void ValidaProduto(NotaFiscalDeEntradaIntegracaoRequestDTO.ItemDTO itemDTO, int numeroItem)
            {
                if (itemDTO.ProdutoOuServico == null)
                {
                    // Without the product block none of the following checks can read it, so the
                    // item stops here.
                    erros.Add($"Produto ou serviço do item {numeroItem} não informado");
                    return;
                }

                // Stays null when the item has no stock item or the lookup fails. The stock-unit
                // compatibility test below is then skipped.
                ItemDeEstoqueBO itemDeEstoque = null;

                // A null IdItemDeEstoque compares false here, so an item without a stock item
                // skips the lookup and is not an error.
                if (itemDTO.ProdutoOuServico.IdItemDeEstoque <= 0)
                {
                    erros.Add($"Id do produto ou serviço do item {numeroItem} inválido");
                }
                else if (itemDTO.ProdutoOuServico.IdItemDeEstoque != null)
                {
                    itemDeEstoque = repositorio.ItensDeEstoque.Consulta((int)itemDTO.ProdutoOuServico.IdItemDeEstoque);

                    if (itemDeEstoque == null)
                    {
                        erros.Add($"Produto ou serviço do item {numeroItem} não encontrado");
                    }
                    else
                    {
                        itemDeEstoque.Repositorio = itemDeEstoque.Repositorio ?? repositorio;
                    }
                }

                if (string.IsNullOrWhiteSpace(itemDTO.ProdutoOuServico.Discriminacao))
                {
                    erros.Add($"Discriminação do produto ou serviço do item {numeroItem} não informada");
                }
                else if (itemDTO.ProdutoOuServico.Discriminacao.Length > 4000)
                {
                    erros.Add($"Discriminação do produto ou serviço do item {numeroItem} excede o limite de 4000 caracteres");
                }

                // Unlike the stock item, the unit of measure is mandatory for every item.
                if (itemDTO.ProdutoOuServico.IdUnidade == null || itemDTO.ProdutoOuServico.IdUnidade <= 0)
                {
                    erros.Add($"Id da unidade de medida {numeroItem} inválido");
                }
                else
                {
                    UnidadeDeMedidaBO unidade = repositorio.UnidadesDeMedida.ConsultaUnidade((int)itemDTO.ProdutoOuServico.IdUnidade);

                    if (unidade == null)
                    {
                        erros.Add($"Unidade de medida do item {numeroItem} não encontrada");
                    }
                    else
                    {
                        unidade.Repositorio = unidade.Repositorio ?? repositorio;

                        // The stock-unit compatibility check applies only to items going to stock
                        // whose stock item has a unit.
                        if (itemDTO.Destino == "Estoque" && itemDeEstoque?.Unidade != null && !unidade.IsCompativel(itemDeEstoque.Unidade.Id))
                        {
                            erros.Add($"Unidade de medida do item {numeroItem} não é compatível com a unidade do estoque");
                        }
                    }
                }

                // A lot also needs the stock item id, because the lot must belong to that same
                // stock item.
                if (itemDTO.ProdutoOuServico.IdLote != null)
                {
                    if (itemDTO.ProdutoOuServico.IdLote <= 0)
                    {
                        erros.Add($"Id do lote do item {numeroItem} inválido");
                    }
                    else if (itemDTO.ProdutoOuServico.IdItemDeEstoque == null)
                    {
                        erros.Add($"Id do item de estoque do lote do item {numeroItem} não informado");
                    }
                    else
                    {
                        LoteDeEstoqueBO lote = repositorio.LotesDeEstoque.ConsultaLote((int)itemDTO.ProdutoOuServico.IdLote);

                        if (lote == null)
                        {
                            erros.Add($"Lote do item {numeroItem} não encontrado");
                        }
                        else if (lote.IdItemDeEstoque != itemDTO.ProdutoOuServico.IdItemDeEstoque)
                        {
                            erros.Add($"Lote do item {numeroItem} não pertence ao produto ou serviço informado");
                        }
                    }
                }

                // The quality report id is looked up among product classifications; only its
                // existence is checked.
                if (itemDTO.ProdutoOuServico.IdLaudoDeQualidade != null)
                {
                    if (itemDTO.ProdutoOuServico.IdLaudoDeQualidade <= 0)
                    {
                        erros.Add($"Id do laudo de qualidade do item {numeroItem} inválido");
                    }
                    else if (repositorio.ClassificacoesDeProdutos.Consulta((int)itemDTO.ProdutoOuServico.IdLaudoDeQualidade) == null)
                    {
                        erros.Add($"Laudo de qualidade do item {numeroItem} não encontrado");
                    }
                }

                // A quantity of zero is accepted; only negatives are rejected here.
                if (itemDTO.ProdutoOuServico.Quantidade < 0)
                {
                    erros.Add($"Quantidade do item {numeroItem} inválida");
                }

                if (itemDTO.ProdutoOuServico.QuantidadeDescontos < 0)
                {
                    erros.Add($"Quantidade descontada do item {numeroItem} inválida");
                }

                // The informed net quantity must match quantity minus discounted quantity exactly,
                // with no tolerance. Example: 1000 minus 20 must be declared as 980.
                decimal quantidadeLiquida = itemDTO.ProdutoOuServico.Quantidade - itemDTO.ProdutoOuServico.QuantidadeDescontos;

                if (itemDTO.ProdutoOuServico.QuantidadeLiquida != quantidadeLiquida)
                {
                    erros.Add($"Quantidade líquida do item {numeroItem} incorreta");
                }

                // The four value additions and deductions below may each be zero, but none may be
                // negative.
                if (itemDTO.ProdutoOuServico.ValorDesconto < 0)
                {
                    erros.Add($"Valor do desconto do item {numeroItem} inválido");
                }

                if (itemDTO.ProdutoOuServico.ValorFrete < 0)
                {
                    erros.Add($"Valor do frete do item {numeroItem} inválido");
                }

                if (itemDTO.ProdutoOuServico.ValorSeguro < 0)
                {
                    erros.Add($"Valor do seguro do item {numeroItem} inválido");
                }

                if (itemDTO.ProdutoOuServico.ValorOutrasDespesas < 0)
                {
                    erros.Add($"Valor de outras despesas do item {numeroItem} inválido");
                }

                // IPI counts as an addition to the line value and the item discount is subtracted.
                // Example: value 100, freight 5, insurance 2, other 1, IPI 10, discount 8 gives
                // net 110.
                decimal acrescimos = itemDTO.ProdutoOuServico.ValorFrete + itemDTO.ProdutoOuServico.ValorSeguro + itemDTO.ProdutoOuServico.ValorOutrasDespesas + (itemDTO.Ipi?.ValorDoTributo ?? 0) - itemDTO.ProdutoOuServico.ValorDesconto;

                decimal valorLiquido = itemDTO.ProdutoOuServico.Valor + acrescimos;

                if (itemDTO.ProdutoOuServico.ValorLiquido != valorLiquido)
                {
                    erros.Add($"Valor líquido do item {numeroItem} incorreto");
                }

                if (itemDTO.ProdutoOuServico.ValorRateioFrete < 0)
                {
                    erros.Add($"Valor do rateio do frete não incluso do item {numeroItem} inválido");
                }

                // Freight apportioned from outside the note is added after the net line value.
                // Example: net 110 plus 4 apportioned gives a final net of 114.
                decimal valorFinalLiquido = valorLiquido + itemDTO.ProdutoOuServico.ValorRateioFrete;

                if (itemDTO.ProdutoOuServico.ValorFinalLiquido != valorFinalLiquido)
                {
                    erros.Add($"Valor final líquido do item {numeroItem} incorreto");
                }

                // "SEM GTIN" in any letter case marks a product without a barcode and skips both
                // checks. The length test comes first, so a 10-character value gets only the
                // length message.
                if (!string.IsNullOrWhiteSpace(itemDTO.ProdutoOuServico.GTINDoProduto) && itemDTO.ProdutoOuServico.GTINDoProduto.ToUpper() != "SEM GTIN")
                {
                    if (!new List<int> { 8, 12, 13, 14 }.Contains(itemDTO.ProdutoOuServico.GTINDoProduto.Length))
                    {
                        erros.Add($"Comprimento do GTIN do item {numeroItem} diferente de 8, 12, 13, 14");
                    }
                    else if (!itemDTO.ProdutoOuServico.GTINDoProduto.IsNumeric())
                    {
                        erros.Add($"GTIN do item {numeroItem} não numérico");
                    }
                }

                // NCM is optional but, when present, must be exactly 8 digits. The length is
                // tested before the digits.
                if (!string.IsNullOrWhiteSpace(itemDTO.ProdutoOuServico.CodigoNcmDoProduto))
                {
                    if (itemDTO.ProdutoOuServico.CodigoNcmDoProduto.Length != 8)
                    {
                        erros.Add($"Comprimento do NCM do item {numeroItem} diferente de 8");
                    }
                    else if (!itemDTO.ProdutoOuServico.CodigoNcmDoProduto.IsNumeric())
                    {
                        erros.Add($"NCM do item {numeroItem} não numérico");
                    }
                }

                // The origin code must equal the Codigo of an entry in
                // OrigemDeMercadoriaVO.Origens().
                if (!string.IsNullOrWhiteSpace(itemDTO.ProdutoOuServico.OrigemMercadoria))
                {
                    if (!OrigemDeMercadoriaVO.Origens().Select(o => o.Codigo).Contains(itemDTO.ProdutoOuServico.OrigemMercadoria))
                    {
                        erros.Add($"Código de origem do item {numeroItem} inválido");
                    }
                }

                // CEST, when present, must be exactly 7 digits. The length is tested before the
                // digits.
                if (!string.IsNullOrWhiteSpace(itemDTO.ProdutoOuServico.Cest))
                {
                    if (itemDTO.ProdutoOuServico.Cest.Length != 7)
                    {
                        erros.Add($"Comprimento do CEST do item {numeroItem} diferente de 7");
                    }
                    else if (!itemDTO.ProdutoOuServico.Cest.IsNumeric())
                    {
                        erros.Add($"CEST do item {numeroItem} não numérico");
                    }
                }

                // Only the length of the IPI exception code is checked, not whether it is numeric.
                if (!string.IsNullOrWhiteSpace(itemDTO.ProdutoOuServico.CodigoExcecaoIpiDoProduto))
                {
                    if (!new List<int> { 2, 3 }.Contains(itemDTO.ProdutoOuServico.CodigoExcecaoIpiDoProduto.Length))
                    {
                        erros.Add($"Comprimento do código de exceção do IPI do item {numeroItem} diferente de 2 ou 3");
                    }
                }
            }

            #endregion

            #region Validação da ordem de compra do item

            // Checks an item's purchase-order link as a chain of early returns. The entry type and
            // product must exist, and the presence of an order must fit the entry type and
            // VALIDA_NOTA_CONTRA_ORDEM. Then come the order item, its approval and cancellation,
            // company, product, supplier, currency, unit and, last, the unit price.
            void ValidaOrdemDeCompraDoItem(NotaFiscalDeEntradaIntegracaoRequestDTO.ItemDTO itemDTO, int numeroItem)
            {
                // An unknown entry type was already reported by the header check, so here it just
                // ends the order checks.
                TipoDeEntradaVO tipoDeEntrada = TipoDeEntradaVO.Tipo(notaDTO.IdTipoDeEntrada);

                if (tipoDeEntrada == null)
                {
                    return;
                }

                // A missing product block was reported by ValidaProduto, so nothing here is
                // checked without it.
                if (itemDTO.ProdutoOuServico == null)
                {
                    return;
                }

                // An order link on an entry type that does not accept orders is reported once and
                // ends this item's order checks.
                if (!tipoDeEntrada.IsCompativelComOrdemDeCompra && itemDTO.OrdemDeCompra != null)
                {
                    erros.Add($"Ordem de compra informada para o item {numeroItem}, mas o tipo de entrada da nota não é compatível com ordem de compra");
                    return;
                }

                // With this parameter on, every item of an order-compatible entry type must carry
                // an order.
                if (tipoDeEntrada.IsCompativelComOrdemDeCompra && repositorio.ParametrosDeSistema.ValorDeParametroAsBool("VALIDA_NOTA_CONTRA_ORDEM") && itemDTO.OrdemDeCompra == null)
                {
                    erros.Add($"Ordem de compra obrigatória não informada para o item {numeroItem}");
                    return;
                }

                if (itemDTO.OrdemDeCompra == null)
                {
                    return;
                }

                // The order is loaded through the id of its item, not through an order id, so this
                // id must be positive.
                if (itemDTO.OrdemDeCompra.IdItemDaOrdem <= 0)
                {
                    erros.Add($"Id do item da ordem de compra do item {numeroItem} inválido");
                    return;
                }

                OrdemDeCompraBO ordemDeCompra = repositorio.OrdensDeCompras.ConsultaOrdemPeloIdDoItem(itemDTO.OrdemDeCompra.IdItemDaOrdem);

                if (ordemDeCompra == null)
                {
                    erros.Add($"Ordem de compra do item {numeroItem} não encontrada");
                    return;
                }

                // Replaces any repository the order carried before its items and flags are read.
                ordemDeCompra.Repositorio = repositorio;

                // The order was found through this item id, but the item is still searched in
                // Itens and its absence reported.
                OrdemDeCompraBO.ItemBO itemDaOrdem = ordemDeCompra.Itens.FirstOrDefault(i => i.Id == itemDTO.OrdemDeCompra.IdItemDaOrdem);

                if (itemDaOrdem == null)
                {
                    erros.Add($"Item da ordem de compra do item {numeroItem} não encontrado");
                    return;
                }

                // Approval and cancellation stop further checks; company and product mismatches
                // are reported together and checking continues.
                if (!ordemDeCompra.IsAprovada)
                {
                    erros.Add($"A ordem de compra do item {numeroItem} não está aprovada");
                    return;
                }

                if (ordemDeCompra.IsCancelada)
                {
                    erros.Add($"A ordem de compra do item {numeroItem} está cancelada");
                    return;
                }

                if (ordemDeCompra.IdEmpresa != notaDTO.IdEmpresa)
                {
                    erros.Add($"A ordem de compra do item {numeroItem} não pertence à empresa informada");
                }

                // This compares nullable ids, so a note item and an order item that both lack a
                // stock item count as a match.
                if (itemDaOrdem.IdItemDeEstoque != itemDTO.ProdutoOuServico?.IdItemDeEstoque)
                {
                    erros.Add($"O produto da ordem de compra do item {numeroItem} não corresponde ao produto ou serviço informado");
                }

                // This parameter decides whether a supplier with a different id may still match by
                // CNPJ/CPF root.
                bool permiteVinculacaoPelaRaiz = repositorio.ParametrosDeSistema.ValorDeParametroAsBool("PERMITIR_VINCULACAO_DE_OC_PELA_RAIZ_DO_CNPJ");

                // With different ids and root linking off, the mismatch is reported at once. In
                // every other case, both suppliers are loaded and compared.
                if (ordemDeCompra.IdFornecedor != notaDTO.IdFornecedor && !permiteVinculacaoPelaRaiz)
                {
                    erros.Add($"A ordem de compra do item {numeroItem} não pertence ao fornecedor informado");
                }
                else
                {
                    ClienteFornecedorBO fornecedorDaOrdem = repositorio.ClientesFornecedores.Consulta(ordemDeCompra.IdFornecedor);
                    ClienteFornecedorBO fornecedorDaNota = repositorio.ClientesFornecedores.Consulta(notaDTO.IdFornecedor);

                    // Compares only the first 8 characters of the two CNPJ/CPF values, so orders
                    // from another branch under the same root are accepted. This branch also runs
                    // when the suppliers are identical, since the else covers both equal ids and
                    // the root permission.
                    if (fornecedorDaOrdem == null || fornecedorDaNota == null || !fornecedorDaOrdem.CnpjCpf.StartsWith(fornecedorDaNota.CnpjCpf.Substring(0, 8)))
                    {
                        erros.Add($"O fornecedor da ordem de compra do item {numeroItem} não corresponde ao fornecedor informado");
                    }
                }

                // Currency id 1 is accepted without a lookup. Any other positive id must exist in
                // Moedas.
                if (itemDTO.OrdemDeCompra.IdMoeda <= 0)
                {
                    erros.Add($"Id da moeda da ordem de compra do item {numeroItem} inválido");
                }
                else if (itemDTO.OrdemDeCompra.IdMoeda != 1 && repositorio.Moedas.ConsultaMoeda(itemDTO.OrdemDeCompra.IdMoeda) == null)
                {
                    erros.Add($"Moeda da ordem de compra do item {numeroItem} não encontrada");
                }

                if (itemDTO.OrdemDeCompra.IdUnidadeDeMedida <= 0)
                {
                    erros.Add($"Id da unidade de medida da ordem de compra do item {numeroItem} inválido");
                }
                else
                {
                    // An unknown order unit, or one incompatible with the item's unit, returns
                    // early and skips the price check.
                    UnidadeDeMedidaBO unidadeDaOrdem = repositorio.UnidadesDeMedida.ConsultaUnidade(itemDTO.OrdemDeCompra.IdUnidadeDeMedida);

                    if (unidadeDaOrdem == null)
                    {
                        erros.Add($"Unidade de medida da ordem de compra do item {numeroItem} não encontrada");
                        return;
                    }

                    if (itemDTO.ProdutoOuServico?.IdUnidade != null && !unidadeDaOrdem.IsCompativel((int)itemDTO.ProdutoOuServico.IdUnidade))
                    {
                        erros.Add($"Unidade de medida da ordem de compra do item {numeroItem} não é compatível com a unidade do produto ou serviço informado");
                        return;
                    }
                }

                // A non-positive average unit price ends the checks, since there is no price to
                // compare against.
                if (itemDTO.OrdemDeCompra.ValorUnitarioMedio <= 0)
                {
                    erros.Add($"Valor unitário médio da ordem de compra do item {numeroItem} inválido");
                    return;
                }

                // The price comparison runs only when the order currency id is 1; other currency
                // ids skip it entirely.
                if (itemDTO.OrdemDeCompra.IdMoeda == 1)
                {
                    // The limit is an absolute amount per order unit, and only a note price above
                    // the order price by more than it fails. Example: limit 0.05, order price
                    // 2.00, final net 1030 over 500 converted units gives 2.06; the difference of
                    // 0.06 exceeds 0.05 and is reported.
                    decimal limiteDeVariacao = repositorio.ParametrosDeSistema.ValorDeParametroAsDecimal("LIMITE_VARIACAO_PRECOS_DE_COMPRA");

                    // With IdUnidade null, id 0 is looked up. If that finds nothing, the test
                    // right below ends the check.
                    UnidadeDeMedidaBO unidadeDaNota = repositorio.UnidadesDeMedida.ConsultaUnidade(itemDTO.ProdutoOuServico.IdUnidade ?? 0);
                    UnidadeDeMedidaBO unidadeDaOrdemDeCompra = repositorio.UnidadesDeMedida.ConsultaUnidade(itemDTO.OrdemDeCompra.IdUnidadeDeMedida);

                    // A missing or unknown unit was already reported above, and leaves no quantity
                    // to convert.
                    if (unidadeDaNota == null || unidadeDaOrdemDeCompra == null)
                    {
                        return;
                    }

                    decimal quantidadeConvertida = ConverteQuantidade(itemDTO, unidadeDaNota, unidadeDaOrdemDeCompra);

                    // Quantity is first converted into the order's unit so both prices are per the
                    // same unit. A zero converted quantity makes the note price 0, which can never
                    // exceed the order price.
                    decimal precoUnitarioDaNota = quantidadeConvertida > 0 ? decimal.Round(itemDTO.ProdutoOuServico.ValorFinalLiquido / quantidadeConvertida, 6) : 0;
                    decimal precoUnitarioDaOrdem = decimal.Round(itemDTO.OrdemDeCompra.ValorUnitarioMedio, 6);

                    if (precoUnitarioDaNota - precoUnitarioDaOrdem > limiteDeVariacao)
                    {
                        erros.Add($"Preço do item {numeroItem} não corresponde ao preço da ordem de compra");
                    }
                }
            }

            #endregion

            #region Validação de manutenção de imobilizado

            // The two maintenance destinations require the maintenance block. Any other
            // destination may still send one, and it is then validated the same way.
            void ValidaManutencaoDeImobilizado(NotaFiscalDeEntradaIntegracaoRequestDTO.ItemDTO itemDTO, int numeroItem)
            {
                if (!string.IsNullOrWhiteSpace(itemDTO.Destino))
                {
                    if (itemDTO.Destino == "Manutenção preventiva de ativo fixo" || itemDTO.Destino == "Manutenção corretiva de ativo fixo")
                    {
                        if (itemDTO.ManutencaoDeImobilizado == null)
                        {
                            erros.Add($"Dados do item de imobilizado relacionados à manutenção do item {numeroItem} não informados");
                            return;
                        }
                    }
                }

                if (itemDTO.ManutencaoDeImobilizado == null)
                {
                    return;
                }

                // Only the sign of the fixed-asset item id is checked here; the item is looked up
                // only later, in SalvaNota.
                if (itemDTO.ManutencaoDeImobilizado.IdItemDeImobilizado <= 0)
                {
                    erros.Add($"Id do item de imobilizado relacionado à manutenção do item {numeroItem} não informado");
                }

                // A reading of zero is accepted; only negative readings fail.
                if (itemDTO.ManutencaoDeImobilizado.LeituraHorimetro < 0)
                {
                    erros.Add("Leitura do horímetro/odômetro inválida");
                }

                if (!string.IsNullOrWhiteSpace(itemDTO.ManutencaoDeImobilizado.Especialidade) && itemDTO.ManutencaoDeImobilizado.Especialidade.Length > 80)
                {
                    erros.Add($"Especialidade da manutenção do item {numeroItem} excede o limite de 80 caracteres");
                }
            }

            #endregion

            #region Validação de tributos

            // A null tax block means the tax was not sent, so nothing is checked. CST, base, rate
            // and value are validated independently. The recomputation at the end runs only when
            // the declared value is not negative.
            void ValidaTributos(NotaFiscalDeEntradaIntegracaoRequestDTO.TributoDTO tributoDTO, List<string> codigos, string nomeDoTributo, int numeroItem)
            {
                if (tributoDTO == null)
                {
                    return;
                }

                if (tributoDTO.Cst == null)
                {
                    erros.Add($"CST do {nomeDoTributo} do item {numeroItem} não informado");
                }
                else if (!codigos.Contains(tributoDTO.Cst))
                {
                    erros.Add($"CST do {nomeDoTributo} do item {numeroItem} inválido");
                }

                if (tributoDTO.ValorBaseDeCalculo < 0)
                {
                    erros.Add($"Base de cálculo do {nomeDoTributo} do item {numeroItem} inválida");
                }

                // The rate is a percentage, and both 0 and 100 are accepted.
                if (tributoDTO.Aliquota < 0 || tributoDTO.Aliquota > 100)
                {
                    erros.Add($"Alíquota do {nomeDoTributo} do item {numeroItem} inválida");
                }

                if (tributoDTO.ValorDoTributo < 0)
                {
                    erros.Add($"Valor do {nomeDoTributo} do item {numeroItem} inválido");
                    // Returns here so a negative value is not also reported a second time by the
                    // recomputation below.
                    return;
                }

                // Recomputes the tax as rate/100 times base, rounded half away from zero to 2
                // places, and allows a difference of up to one cent. Example: 18% of 100.05 is
                // 18.009, rounded to 18.01; a declared 18.00 or 18.02 passes, 17.99 fails.
                if (Math.Abs(decimal.Round(tributoDTO.Aliquota / 100 * tributoDTO.ValorBaseDeCalculo, 2, MidpointRounding.AwayFromZero) - tributoDTO.ValorDoTributo) > 0.01M)
                {
                    erros.Add($"Valor do {nomeDoTributo} do item {numeroItem} inválido");
                }
            }

            // Mirrors ValidaTributos for substitution taxes, with the same ranges and early return
            // on a negative value.
            void ValidaTributoST(NotaFiscalDeEntradaIntegracaoRequestDTO.TributoDTO tributoDTO, string nomeDoTributo, int numeroItem)
            {
                if (tributoDTO == null)
                {
                    return;
                }

                if (tributoDTO.ValorBaseDeCalculo < 0)
                {
                    erros.Add($"Base de cálculo do {nomeDoTributo} do item {numeroItem} inválida");
                }

                if (tributoDTO.Aliquota < 0 || tributoDTO.Aliquota > 100)
                {
                    erros.Add($"Alíquota do {nomeDoTributo} do item {numeroItem} inválida");
                }

                if (tributoDTO.ValorDoTributo < 0)
                {
                    erros.Add($"Valor do {nomeDoTributo} do item {numeroItem} inválido");
                    return;
                }

                // Same one-cent tolerance as the regular taxes, but ST taxes have no CST to check.
                if (Math.Abs(decimal.Round(tributoDTO.Aliquota / 100 * tributoDTO.ValorBaseDeCalculo, 2, MidpointRounding.AwayFromZero) - tributoDTO.ValorDoTributo) > 0.01M)
                {
                    erros.Add($"Valor do {nomeDoTributo} do item {numeroItem} inválido");
                }
            }

            #endregion

            #region Validação de partidas contábeis

            // Cost-center and business-unit rules need the loaded account, so they run only when
            // contaValida is true. The supplier, value and IRPF checks run whatever the account
            // result.
            void ValidaPartidaContabil(NotaFiscalDeEntradaIntegracaoRequestDTO.PartidaContabilDTO partida, int numeroItem, int numeroPartida)
            {
                ContaContabilBO contaContabil = null;
                // Stays false when the account is missing, not found or inactive. Both blocks that
                // read contaContabil depend on it.
                bool contaValida = false;

                if (partida.IdContaContabil == null)
                {
                    erros.Add($"Conta contábil da partida {numeroPartida} do item {numeroItem} não informada");
                }
                else
                {
                    contaContabil = repositorio.ContasContabeis.ConsultaConta((int)partida.IdContaContabil);

                    if (contaContabil == null)
                    {
                        erros.Add($"Conta contábil data partida {numeroPartida} do item {numeroItem} não cadastrada");
                    }
                    else if (!contaContabil.Ativa)
                    {
                        erros.Add($"Conta contábil da partida {numeroPartida} do item {numeroItem} inativa");
                    }
                    else
                    {
                        contaValida = true;
                    }
                }

                if (contaValida)
                {
                    // The cost center must be present exactly when the account requires it, and is
                    // looked up only when allowed.
                    if (partida.IdCentroDeCustos == null && contaContabil.ExigeCentroDeCustos)
                    {
                        erros.Add($"A partida {numeroPartida} do item {numeroItem} exige centro de custos");
                    }
                    else if (partida.IdCentroDeCustos != null && !contaContabil.ExigeCentroDeCustos)
                    {
                        erros.Add($"A partida {numeroPartida} do item {numeroItem} não aceita centro de custos");
                    }
                    else if (partida.IdCentroDeCustos != null)
                    {
                        CentroDeCustoBO centroDeCustos = repositorio.CentrosDeCustos.Consulta((int)partida.IdCentroDeCustos);

                        if (centroDeCustos == null)
                        {
                            erros.Add($"Centro de custos da partida {numeroPartida} do item {numeroItem} não cadastrado");
                        }
                        else if (!centroDeCustos.Ativo)
                        {
                            erros.Add($"Centro de custos da partida {numeroPartida} do item {numeroItem} inativo");
                        }
                    }
                }

                if (contaValida)
                {
                    // Business unit on an entry line follows the same present-only-when-required
                    // rule as the cost center.
                    if (partida.IdUnidadeDeNegocio == null && contaContabil.ExigeUnidadeDeNegocios)
                    {
                        erros.Add($"A partida {numeroPartida} do item {numeroItem} exige unidade de negócio");
                    }
                    else if (partida.IdUnidadeDeNegocio != null && !contaContabil.ExigeUnidadeDeNegocios)
                    {
                        erros.Add($"A partida {numeroPartida} do item {numeroItem} não aceita unidade de negócio");
                    }
                    else if (partida.IdUnidadeDeNegocio != null)
                    {
                        UnidadeDeNegocioBO unidadeDaPartida = repositorio.UnidadesDeNegocio.ConsultaUnidade((int)partida.IdUnidadeDeNegocio);

                        if (unidadeDaPartida == null)
                        {
                            erros.Add($"Unidade de negócio da partida {numeroPartida} do item {numeroItem} não cadastrada");
                        }
                        else if (!unidadeDaPartida.Ativa)
                        {
                            erros.Add($"Unidade de negócio da partida {numeroPartida} do item {numeroItem} inativa");
                        }
                    }
                }

                // Null and 0 both mean no supplier on the entry line. Any other id must exist.
                if (partida.IdClienteFornecedor != null && partida.IdClienteFornecedor != 0)
                {
                    if (repositorio.ClientesFornecedores.Consulta((int)partida.IdClienteFornecedor) == null)
                    {
                        erros.Add($"Fornecedor da partida {numeroPartida} do item {numeroItem} não cadastrado");
                    }
                }

                // Each entry-line value must be positive, but the entry lines are not summed
                // against the item's value here.
                if (partida.Valor <= 0)
                {
                    erros.Add($"Valor da partida {numeroPartida} do item {numeroItem} inválido");
                }

                // With IRPF on, every entry line needs a rural property that is enabled and owned
                // by or exploited by the company on the entry date.
                if (repositorio.ParametrosDeSistema.ValorDeParametroAsBool("IRPF_ATIVADO"))
                {
                    if (partida.IdImovelRural == null)
                    {
                        erros.Add($"Imóvel rural da partida {numeroPartida} do item {numeroItem} não informado");
                        return;
                    }

                    // Each IRPF failure below returns, so at most one rural-property message is
                    // added per entry line.
                    ImovelRuralBO imovelRural = repositorio.ImoveisRurais.ConsultaImovel((int)partida.IdImovelRural);

                    if (imovelRural == null)
                    {
                        erros.Add($"Imóvel rural da partida {numeroPartida} do item {numeroItem} não cadastrado");
                        return;
                    }

                    if (!imovelRural.IsHabilitadoParaLancamentos)
                    {
                        erros.Add($"Imóvel rural da partida {numeroPartida} do item {numeroItem} não habilitado para lançamentos");
                        return;
                    }

                    // Exploitation is checked against the entry date, not the issue date.
                    if (!imovelRural.IsPertenceA(notaDTO.IdEmpresa) && !imovelRural.IsExploradoPor(notaDTO.IdEmpresa, notaDTO.DataDeEntrada))
                    {
                        erros.Add($"Imovel rural da partida {numeroPartida} do item {numeroItem} não é explorado pelo destinatário da nota");
                    }
                }
            }

            #endregion

            #region Validação de retenções

            // An absent or empty list is valid; each withholding is numbered from 1 in its
            // messages.
            void ValidaRetencoes(List<NotaFiscalDeEntradaIntegracaoRequestDTO.RetencaoDTO> retencoes)
            {
                if (retencoes == null || !retencoes.Any())
                {
                    return;
                }

                int numeroDaRetencao = 0;

                foreach (var retencao in retencoes)
                {
                    numeroDaRetencao++;

                    ValidaRetencao(retencao, numeroDaRetencao);
                }
            }

            // The four fields are checked independently. Unlike the item taxes, the withheld value
            // is not recomputed from base and percentage.
            void ValidaRetencao(NotaFiscalDeEntradaIntegracaoRequestDTO.RetencaoDTO retencao, int numeroRetencao)
            {
                if (string.IsNullOrWhiteSpace(retencao.NomeDoImposto))
                {
                    erros.Add($"Nome do imposto retido não informado para a retenção {numeroRetencao}");
                }
                else if (retencao.NomeDoImposto.Length > 100)
                {
                    erros.Add($"Nome do importo retido para a retenção {numeroRetencao} excede o limite de 100 caracteres");
                }

                if (retencao.ValorDaBaseDeCalculo <= 0)
                {
                    erros.Add($"Valor da base de cálculo da retenção {numeroRetencao} inválido");
                }

                // The percentage must be above 0 and at most 100. Example: 0 fails, 100 passes,
                // 100.01 fails.
                if (retencao.Percentagem <= 0 || retencao.Percentagem > 100)
                {
                    erros.Add($"Percentagem da retenção {numeroRetencao} inválida");
                }

                if (retencao.ValorDaRetencao <= 0)
                {
                    erros.Add($"Valor da retenção {numeroRetencao} inválido");
                }
            }

            #endregion

            #region Validação de cupons fiscais a acobertar

            // Each failing stage returns, and the last stage is the final check, so at most one
            // receipt message is added per note.
            void ValidaCuponsAAcobertar(List<int> idsCupons)
            {
                // Covered receipts are validated only for the receipt-covering entry type; other
                // types ignore the list.
                if (notaDTO.IdTipoDeEntrada != TipoDeEntradaVO.AcobertamentoDeCF.Id)
                {
                    return;
                }

                if (idsCupons == null || !idsCupons.Any())
                {
                    erros.Add("Cupons fiscais a acobertar não informados");
                    return;
                }

                // Any non-positive id rejects the whole list before the repository is queried.
                if (idsCupons.Any(i => i <= 0))
                {
                    erros.Add("Um ou mais ids de cupons fiscais a acobertar são inválidos");
                    return;
                }

                // Loads all listed receipts in one query. The count comparison that follows relies
                // on one result per distinct id.
                List<NotaFiscalDeCompraBO> cupons = repositorio.NotasFiscaisDeCompra.ListaNotas(idsCupons);

                // Duplicate ids in the list make the counts differ and are reported as not found.
                if (cupons.Count != idsCupons.Count)
                {
                    erros.Add("Um ou mais cupons fiscais a acobertar não foram encontrados");
                    return;
                }

                // Every listed document must have been entered as a purchase with a receipt
                // awaiting a later invoice.
                if (cupons.Any(c => c.IdTipoDeEntrada != TipoDeEntradaVO.CompraComCFePosteriorEmissaoDeNF.Id))
                {
                    erros.Add("Um ou mais dos documentos informados como cupons fiscais não são do tipo esperado");
                    return;
                }

                // A receipt already linked to this same note is allowed, so saving an edit again
                // does not fail.
                if (cupons.Any(c => c.IdNotaMae > 0 && c.IdNotaMae != notaDTO.IdNota))
                {
                    erros.Add("Um ou mais dos documentos informados como cupons fiscais já estão vinculados a uma nota mãe");
                }
            }

            #endregion
        }

        /// <summary>
        /// Saves in stages with a SubmitChanges after each, so a later exception leaves the earlier
        /// stages written unless the caller wraps the call.
        /// </summary>
        public IdentificadorDTO SalvaNota(NotaFiscalDeEntradaIntegracaoRequestDTO notaDTO, UsuarioBO usuario)
        {
            // On edit, the note's purchase deliveries are removed first, so the ones created later
            // do not add to the old ones.
            if (notaDTO.IdNota > 0)
            {
                this.repositorio.EntregasDeCompras.ExcluiEntregasDaNota(notaDTO.IdNota);

                // This deletion is committed on its own, before the note is loaded or checked to
                // exist.
                this.repositorio.SubmitChanges();
            }

            // IdNota 0 creates a new note; a positive id that is not found raises an exception.
            NotaFiscalDeCompraBO notaFiscalDeCompra = notaDTO.IdNota == 0 ? new NotaFiscalDeCompraBO() : this.repositorio.NotasFiscaisDeCompra.ConsultaNota(notaDTO.IdNota, this.repositorio);

            if (notaFiscalDeCompra == null)
            {
                throw new Exception("Nota fiscal não encontrada!");
            }

            // The repository is attached before Atualiza and Valida run on the business object.
            notaFiscalDeCompra.Repositorio = this.repositorio;

            // Conversão DTO -> BO

            notaFiscalDeCompra.Atualiza(notaDTO);

            // Validações da BO

            notaFiscalDeCompra.Valida();

            // Saving and submitting here gives a new note its Id. The fixed-asset links, the
            // movement lookups and the accounting entries keyed by "NotaFiscalDeFornecedor" below
            // all use that Id.
            this.repositorio.NotasFiscaisDeCompra.SalvaNota(notaFiscalDeCompra);
            this.repositorio.SubmitChanges();

            // Receipts are covered only after the note has its id from the first SubmitChanges.
            List<NotaFiscalDeCompraBO> cuponsFiscais = notaFiscalDeCompra.AcobertaCuponsFiscais(notaDTO);

            // All covered receipts are saved together and committed with one SubmitChanges; no
            // submit happens when there are none.
            if (cuponsFiscais.Any())
            {
                foreach (var cupomFiscal in cuponsFiscais)
                {
                    this.repositorio.NotasFiscaisDeCompra.SalvaNota(cupomFiscal);
                }

                this.repositorio.SubmitChanges();
            }

            #region Vínculo de manutenção de imobilizado

            // Relies on notaFiscalDeCompra.Itens keeping the same order and count as
            // notaDTO.Itens, since index i reads both lists.
            for (int i = 0; i < notaDTO.Itens.Count; i++)
            {
                var itemDTO = notaDTO.Itens[i];
                // Only items with destination "Imobilizado" and a maintenance block are linked. An
                // unknown fixed-asset item is skipped without an error.
                if (itemDTO.Destino != "Imobilizado" || itemDTO.ManutencaoDeImobilizado == null)
                {
                    continue;
                }

                var item = this.repositorio.ItensDoImobilizado.Consulta(itemDTO.ManutencaoDeImobilizado.IdItemDeImobilizado);

                if (item == null)
                {
                    continue;
                }

                var itemDaNota = notaFiscalDeCompra.Itens[i];

                // This reads the note item's Id after the note was submitted above, and stores it
                // on the fixed-asset item.
                item.IdItemDeNotaFiscalDeFornecedor = itemDaNota.Id;

                // Saved without its own submit; a later SubmitChanges in this method commits it.
                this.repositorio.ItensDoImobilizado.Salva(item);
            }

            #endregion

            // Stock items changed while filling the note are saved once each, and the cache for
            // the current database is cleared so later reads see them.
            List<ItemDeEstoqueBO> alterados = notaFiscalDeCompra.Itens.Where(i => i.ItemDeEstoque != null && i.ItemDeEstoque.IsChanged).Select(i => i.ItemDeEstoque).Distinct().ToList();

            if (alterados.Any())
            {
                this.repositorio.ItensDeEstoque.Salva(alterados);

                this.repositorio.SubmitChanges();

                CacheProvider.RemoveCache(WorkingUnit.GetDb().Connection.Database);
            }

            // Collects old and new movements together so that balances are revalidated for both.
            List<MovimentoDeEstoqueBO> movimentos = new List<MovimentoDeEstoqueBO>();

            // The old movements are kept in the list before deletion so balances are revalidated
            // for what was removed as well.
            var movimentosAntigos = this.repositorio.MovimentosDeEstoque.ListaMovimentos("NotaFiscalDeFornecedor", notaFiscalDeCompra.Id);

            List<MovimentoDeEstoqueBO> novosMovimentos = new List<MovimentoDeEstoqueBO>();

            movimentos.AddRange(movimentosAntigos);

            // Deleted without a submit of its own. It is committed with the new movements, or by a
            // later SubmitChanges when none are generated.
            this.repositorio.MovimentosDeEstoque.ExcluiMovimentos("NotaFiscalDeFornecedor", notaFiscalDeCompra.Id);

            // Stock movements are generated only when the no-order purchase status is absent or
            // approved; otherwise only the old ones are removed.
            if (notaFiscalDeCompra.SituacaoDeCompraSemOrdem == null || notaFiscalDeCompra.SituacaoDeCompraSemOrdem == SituacaoDeAprovacaoVO.Aprovada.Codigo)
            {
                // A sales return uses its own movement generation; every other entry type uses the
                // regular one.
                novosMovimentos = notaFiscalDeCompra.TipoDeEntrada == TipoDeEntradaVO.DevolucaoDeVenda ? notaFiscalDeCompra.GeraMovimentosDeDevolucaoParaEstoque(usuario.Id) : notaFiscalDeCompra.GeraMovimentosDeEstoque(usuario.Id);

                movimentos.AddRange(novosMovimentos);

                this.repositorio.MovimentosDeEstoque.SalvaMovimentos(novosMovimentos);
                this.repositorio.SubmitChanges();

                // Exit movements are generated only after the entries are committed, and saved and
                // committed as a separate step.
                var movimentosDeSaida = notaFiscalDeCompra.GeraSaidasDeEstoque();

                this.repositorio.MovimentosDeEstoque.SalvaMovimentos(movimentosDeSaida);
                this.repositorio.SubmitChanges();

                // The stock exits are validated right after they are saved, before the full set of
                // movements.
                this.repositorio.SaldosDeEstoque.Valida(movimentosDeSaida);
            }

            if (movimentos.Any())
            {
                // Revalidates balances over the old and new movements together. With nothing to
                // check, the call is skipped.
                this.repositorio.SaldosDeEstoque.Valida(movimentos);
            }

            #region Atualiza lançamentos contábeis

            // Stays null in the transfer or zero-value branch, and is passed to the IRPF service
            // in either case.
            LancamentoContabilBO lancamento = null;

            // Transfers and zero-value notes keep no accounting entry, so any earlier entry of the
            // note is deleted.
            if (notaFiscalDeCompra.TipoDeEntrada == TipoDeEntradaVO.RemessaOuTransferencia || notaFiscalDeCompra.ValorLiquido == 0.0M)
            {
                this.repositorio.LancamentosContabeis.Exclui("NotaFiscalDeFornecedor", notaFiscalDeCompra.Id);

                this.repositorio.SubmitChanges();
            }
            else
            {
                // A null result means nothing is saved as the note's accounting entry in this
                // branch.
                lancamento = notaFiscalDeCompra.ContabilizaNota(usuario.Id);

                if (lancamento != null)
                {
                    this.repositorio.LancamentosContabeis.Salva(lancamento);
                }



                // The stock entry for a sales return is created only when this save produced new
                // movements.
                if ((notaFiscalDeCompra.TipoDeEntrada == TipoDeEntradaVO.DevolucaoDeVenda) && novosMovimentos.Any())
                {
                    var lancamentoEstoque = notaFiscalDeCompra.ContabilizaDevolucaoParaEstoque(novosMovimentos);

                    this.repositorio.LancamentosContabeis.Salva(lancamentoEstoque);
                }

                this.repositorio.SubmitChanges();
            }

            #endregion

            #region Lançamentos no IRPF

            // Runs in every case; in the transfer or zero-value case the entry passed is null.
            new LancamentoIRPFService(this.repositorio).Contabiliza(lancamento);

            #endregion

            #region Contas a pagar de tributos retidos

            // With this parameter off, withholding payables are not touched at all.
            if (repositorio.ParametrosDeSistema.ValorDeParametroAsBool("GERACAO_CONTAS_A_PAGAR_TRIBUTOS_RETIDOS"))
            {
                // Also runs when no withholdings are left but persisted ones exist, so payables of
                // removed withholdings are updated.
                if (notaFiscalDeCompra.Retencoes.ValorTotal > 0.0M || notaFiscalDeCompra.ValorTotalDasRetencoesPersistidas > 0.0M)
                {
                    notaFiscalDeCompra.AtualizaContasAPagarDeImpostosRetidos();

                    this.repositorio.SubmitChanges();
                }
            }

            #endregion

            #region Dispensa de contas a pagar

            // The automatic waiver is created only if the note has no integration yet, so repeated
            // saves do not duplicate it.
            if (notaFiscalDeCompra.IsDeveGerarDispensaAutomaticaDeContasAPagar && !notaFiscalDeCompra.Integracoes.Any())
            {
                // The waiver is recorded as an integration of the note; saving it makes
                // Integracoes non-empty for later saves.
                IntegracaoDeNotaFiscalDeFornecedorBO integracao = notaFiscalDeCompra.DispensaLancamentoEmContasAPagar();

                this.repositorio.IntegracoesDeNotasFiscaisDeFornecedores.SalvaIntegracao(integracao);
                this.repositorio.SubmitChanges();
            }

            // When a waiver is no longer needed, only the first non-payable integration is
            // removed.
            if (!notaFiscalDeCompra.IsDeveGerarDispensaAutomaticaDeContasAPagar && notaFiscalDeCompra.Integracoes.Any(i => !i.IsContasAPagar))
            {
                // Picks the first integration that is not accounts payable. Any others stay as
                // they are.
                IntegracaoDeNotaFiscalDeFornecedorBO integracao = notaFiscalDeCompra.Integracoes.First(i => !i.IsContasAPagar);

                this.repositorio.IntegracoesDeNotasFiscaisDeFornecedores.ExcluiIntegracao(integracao.Id);
                this.repositorio.SubmitChanges();
            }

            #endregion

            // With this customization on, order checks, deliveries and order quantity updates are
            // all skipped.
            if (!this.repositorio.ParametrosDeSistema.ValorDeParametroAsBool("JMK_CUSTOMIZACAO_COMPRAS"))
            {
                #region Vínculos de entrega e ordem de compra

                // Lists the orders tied to this note so each note item with an order link can be
                // checked against them. An empty list skips the item loop.
                List<OrdemDeCompraBO> ordens = this.repositorio.OrdensDeCompras.ListaOrdensRelacionadasANotaFiscalDeCompra(notaFiscalDeCompra.Id);

                if (ordens.Any())
                {
                    foreach (var itemDeNota in notaFiscalDeCompra.Itens)
                    {
                        if (itemDeNota.IdItemDeOrdemDeCompra == null)
                        {
                            continue;
                        }

                        OrdemDeCompraBO.ItemBO item;

                        // Looks the order item up across all related orders. A miss aborts the
                        // save after the earlier stages were already submitted.
                        item = this.obtemItemDeOrdem(ordens, itemDeNota);

                        if (item == null)
                        {
                            throw new Exception("Ordem de compra de " + itemDeNota.Especificacoes + " não encontrado!");
                        }

                        // An order item and a note item that both lack a stock item are accepted
                        // as a match.
                        if (itemDeNota.IdItem == null && item.IdItemDeEstoque == null)
                        {
                            continue;
                        }

                        // This is a nullable comparison: a stock item on only one side, or two
                        // different stock items, counts as a product mismatch and throws.
                        if (itemDeNota.IdItem != item.IdItemDeEstoque)
                        {
                            throw new Exception("O item " + itemDeNota.Especificacoes + " faz referência ao produto incorreto na ordem de compra!");
                        }
                    }
                }

                // These deliveries replace the ones removed at the start of an edit.
                List<EntregaDeCompraBO> entregasAVincular = notaFiscalDeCompra.GeraEntregas();

                if (entregasAVincular.Any())
                {
                    this.repositorio.EntregasDeCompras.Salva(entregasAVincular);

                    this.repositorio.SubmitChanges();

                    #region Atualização das quantidades das ordens de compra

                    // Recurring-service notes verify their orders differently from ordinary ones,
                    // after the deliveries have been saved.
                    if (notaFiscalDeCompra.IsServicoRecorrente)
                    {
                        notaFiscalDeCompra.VerificaOrdensDeComprasDeServicosRecorrentes();
                    }
                    else
                    {
                        notaFiscalDeCompra.VerificaQuantidadesDaOrdemDeCompra();
                    }

                    #endregion
                }

                #endregion
            }

            #region Validação de medições de serviço

            if (repositorio.ParametrosDeSistema.ValorDeParametroAsBool("VALIDAR_MEDICOES_DE_SERVICOS"))
            {
                // Orders are collected from the saved note items; Distinct keeps each order id
                // once.
                List<int> idsOrdens = notaFiscalDeCompra.Itens
                    .Where(i => i.IdOrdemDeCompra != null)
                    .Select(i => (int)i.IdOrdemDeCompra)
                    .Distinct()
                    .ToList();

                List<OrdemDeCompraBO> ordensDeCompra = this.repositorio.OrdensDeCompras.ListaOrdens(idsOrdens);

                // Associa is called on the loaded orders before their measurements, deliveries and
                // items are read.
                this.repositorio.Associa(ordensDeCompra);

                StringBuilder erros = new StringBuilder();

                foreach (var ordemDeCompra in ordensDeCompra)
                {
                    // Only orders that are neither purchase nor recurring service are measured;
                    // for each item, delivered quantity may not exceed the measured quantity.
                    if (ordemDeCompra.TipoDeOrdem == "Compra" || (ordemDeCompra.TipoDeOrdem == "Serviços recorrentes"))
                    {
                        continue;
                    }

                    var medicoes = ordemDeCompra.Medicoes.ToLookup(m => m.IdItemDeOrdemDeCompra);
                    var entregas = ordemDeCompra.Entregas.ToLookup(e => e.IdItemDeOrdemDeCompra);

                    foreach (var itemDeOrdem in ordemDeCompra.Itens)
                    {
                        // Example: measurements of 40 and 30 give 70; deliveries of 50 and 25 give
                        // 75, which exceeds 70 and adds this line. The deliveries include those
                        // just saved for this note.
                        decimal saldoMedido = medicoes[itemDeOrdem.Id].Sum(m => m.QuantidadeMedida);

                        if (entregas[itemDeOrdem.Id].Sum(e => e.Quantidade) > saldoMedido)
                        {
                            erros.AppendLine($"Medição insuficiente para {itemDeOrdem.NomeDoItem}");
                        }
                    }
                }

                if (erros.Length > 0)
                {
                    // Reports every item with insufficient measurement together, after the earlier
                    // stages have already been submitted.
                    throw new Exception(erros.ToString());
                }
            }

            #endregion

            #region Customizacões específicas

            // Read again here, independently of the read in ValidaOrdemDeCompraDoItem.
            bool validaNotaContraOrdem = repositorio.ParametrosDeSistema.ValorDeParametroAsBool("VALIDA_NOTA_CONTRA_ORDEM");

            // The fleet validation runs only for fleet entry types when the note-versus-order
            // parameter is on.
            if (notaFiscalDeCompra.TipoDeEntrada.IsGestaoDeFrotas && validaNotaContraOrdem)
            {
                // Runs after all earlier stages have been committed.
                new ValidacaoDeComprasFrotasService(repositorio).Valida(notaFiscalDeCompra);
            }

            #endregion

            #region Vínculo com nota de débito

            // Null and 0 both mean the note is not tied to a debit note.
            if (notaFiscalDeCompra.IdNotaDeDebito != null && notaFiscalDeCompra.IdNotaDeDebito != 0)
            {
                NotaDeDebitoBO notaDeDebito = this.repositorio.NotasDeDebito.ConsultaNota((int)notaFiscalDeCompra.IdNotaDeDebito);

                if (notaDeDebito == null)
                {
                    throw new Exception("Nota de débito não encontrada!");
                }

                notaDeDebito.Repositorio = this.repositorio;

                // Records the note as an expense to reimburse on the debit note, which is then
                // saved and committed.
                notaDeDebito.LancaDespesaAReembolsar(notaFiscalDeCompra);

                this.repositorio.NotasDeDebito.SalvaNota(notaDeDebito);

                this.repositorio.SubmitChanges();
            }

            #endregion

            #region Atualiza equivalências de fornecedor

            // Reads ProdutoOuServico without a null check, so every item must carry it here.
            var todosItensComEquivalencia = notaDTO.Itens.Where(i => i.ProdutoOuServico.IdItemDeEstoque != null && !string.IsNullOrWhiteSpace(i.ProdutoOuServico.CodigoDoProdutoDoFornecedor)).ToList();

            if (todosItensComEquivalencia.Any())
            {
                // Equivalences are keyed by the supplier's product code; the dictionary gets each
                // new entry so a repeated code in the same note updates it instead of adding a
                // second one.
                var existentes = this.repositorio.EquivalenciasFornecedores.ListaEquivalenciasAsDictionary(notaFiscalDeCompra.IdFornecedor, "ItemDeEstoque");

                foreach (var dto in todosItensComEquivalencia)
                {
                    // When the code is absent, TryGetValue leaves equivalencia null, and the null
                    // test below creates a new one.
                    existentes.TryGetValue(dto.ProdutoOuServico.CodigoDoProdutoDoFornecedor, out EquivalenciaFornecedorBO equivalencia);

                    if (equivalencia == null)
                    {
                        equivalencia = new EquivalenciaFornecedorBO
                        {
                            Classe = "ItemDeEstoque",
                            IdEquivalente = (int)dto.ProdutoOuServico.IdItemDeEstoque,
                            IdFornecedor = notaFiscalDeCompra.IdFornecedor,
                            Valor = dto.ProdutoOuServico.CodigoDoProdutoDoFornecedor
                        };

                        this.repositorio.EquivalenciasFornecedores.SalvaEquivalencia(equivalencia);

                        // Keyed by the same supplier product code used for the lookup above.
                        existentes.Add(equivalencia.Valor, equivalencia);
                    }
                    else
                    {
                        // An existing code pointing to another stock item is moved to the item of
                        // this note, so the last item in the note wins.
                        if (equivalencia.IdEquivalente != (int)dto.ProdutoOuServico.IdItemDeEstoque)
                        {
                            equivalencia.IdEquivalente = (int)dto.ProdutoOuServico.IdItemDeEstoque;

                            this.repositorio.EquivalenciasFornecedores.SalvaEquivalencia(equivalencia);
                        }
                    }
                }

                // One SubmitChanges commits every equivalence created or changed in the loop.
                this.repositorio.SubmitChanges();
            }

            #endregion

            // Returns the saved note's identifier, taken from the business object after all
            // stages.
            return notaFiscalDeCompra.Identificador;
        }

        /// <summary>
        /// Searches the orders in sequence and returns the first item whose Id equals the note
        /// item's order item id, or null when none matches. SalvaNota treats null as an error.
        /// </summary>
        private OrdemDeCompraBO.ItemBO obtemItemDeOrdem(IEnumerable<OrdemDeCompraBO> ordens, NotaFiscalDeCompraBO.Item itemDeNota)
        {
            foreach (var ordem in ordens)
            {
                var item = ordem.Itens.FirstOrDefault(i => i.Id == itemDeNota.IdItemDeOrdemDeCompra);

                if (item != null)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Converts the note quantity into the target unit through each unit's Multiplo: multiply
        /// by the source multiple, then divide by the target multiple. A target Multiplo of 0 makes
        /// the decimal division throw DivideByZeroException.
        /// </summary>
        internal static decimal ConverteQuantidade(NotaFiscalDeEntradaIntegracaoRequestDTO.ItemDTO itemDTO, UnidadeDeMedidaBO unidadeDeMedidaDaNota, UnidadeDeMedidaBO unidadeDeMedidaAlvo)
        {
            // Each step rounds to 2 places. Example: 3 units with Multiplo 50 give 150.00, and a
            // target Multiplo of 1000 gives 0.15.
            return decimal.Round(decimal.Round(itemDTO.ProdutoOuServico.Quantidade * unidadeDeMedidaDaNota.Multiplo, 2) / unidadeDeMedidaAlvo.Multiplo, 2);
        }
    }
}
