/*
 * Lists the installments of financing contracts that fall due in a period. Lookup tables for
 * companies, suppliers, currencies, business units, agricultural years, rural properties and
 * payables are loaded once into dictionaries keyed by id. A single LINQ query then walks the
 * contracts, filters them by company and supplier, expands their installments, and flattens each
 * installment into a ParcelaDeFinanciamentoDBView whose names and payment data come from those
 * dictionaries. The query runs only when ToList materializes it into the Relatorio wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataAccess.DBView;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.Financeiro;
using Domain.IRPF;

namespace DataAccess.Reader
{
    public class RelatorioDeFinanciamentosReader
    {
        /// <summary>As parcelas dos contratos de financiamento das empresas e fornecedores do filtro, com vencimento no período.</summary>
        public Relatorio GeraRelatorio(FiltroDoRelatorioDeFinanciamentosDTO filtro)
        {
            var banco = WorkingUnit.GetDb().Banco;
            // Building the dictionaries up front makes each id lookup inside the query constant
            // time; ToDictionary throws if a table holds two rows with the same Id.
            var empresas = banco.Tabela<EmpresaBO>().ToDictionary(e => e.Id);
            var fornecedores = banco.Tabela<ClienteFornecedorBO>().ToDictionary(f => f.Id);
            var moedas = banco.Tabela<MoedaBO>().ToDictionary(m => m.Id);
            var unidades = banco.Tabela<UnidadeDeNegocioBO>().ToDictionary(u => u.Id);
            var anos = banco.Tabela<AnoAgricolaBO>().ToDictionary(a => a.Id);
            var imoveis = banco.Tabela<ImovelRuralBO>().ToDictionary(i => i.Id);
            var contasAPagar = banco.Tabela<ContaAPagarBO>().ToDictionary(c => c.Id);
            // When a flag is set it bypasses its id list, so IsIncluirQualquerEmpresa true matches
            // every company even if IdsEmpresas is empty. Due dates are inclusive at both ends and
            // are compared as stored, time included. The let clauses resolve the supplier,
            // property and payable once per installment so several columns can share them; a
            // missing or unknown id yields null.
            var parcelas = from contrato in banco.Tabela<ContratoDeFinanciamentoBO>()
                           where filtro.IsIncluirQualquerEmpresa || filtro.IdsEmpresas.Contains(contrato.IdEmpresa)
                           where filtro.IsIncluirQualquerFornecedor || filtro.IdsFornecedores.Contains(contrato.IdFornecedor)
                           from parcela in contrato.Parcelas
                           where parcela.DataVencimento >= filtro.PeriodoDeVencimento.DataInicial && parcela.DataVencimento <= filtro.PeriodoDeVencimento.DataFinal
                           let fornecedor = fornecedores.TryGetValue(contrato.IdFornecedor, out var f) ? f : null
                           let imovel = contrato.IdImovelRural != null && imoveis.TryGetValue(contrato.IdImovelRural.Value, out var i) ? i : null
                           let conta = parcela.IdContaAPagar != null && contasAPagar.TryGetValue(parcela.IdContaAPagar.Value, out var c) ? c : null
                           orderby parcela.DataVencimento, contrato.Id
                           select new ParcelaDeFinanciamentoDBView
                           {
                               // Every name column falls back to null when its id is absent or not
                               // found, and nullable ids are checked before their dictionary is
                               // consulted. The payable total adds principal, interest and other
                               // additions or discounts, e.g. 1,000 + 80 + (-5) = 1,075. ValorPago
                               // is 0 and DataPagamento is null while no payable is linked or
                               // found. Rows come out by due date, then by contract id.
                               IdContrato = contrato.Id,
                               NumeroDoContrato = contrato.NumeroDoContrato,
                               NumeroParcela = parcela.NumeroParcela,
                               IdEmpresa = contrato.IdEmpresa,
                               NomeDaEmpresa = empresas.TryGetValue(contrato.IdEmpresa, out var e) ? e.Nome : null,
                               IdFornecedor = contrato.IdFornecedor,
                               NomeDoFornecedor = fornecedor?.Nome,
                               CnpjDoFornecedor = fornecedor?.Cnpj,
                               CpfDoFornecedor = fornecedor?.Cpf,
                               IdMoeda = contrato.IdMoeda,
                               NomeDaMoeda = moedas.TryGetValue(contrato.IdMoeda, out var m) ? m.Nome : null,
                               IdUnidadeDeNegocio = contrato.IdUnidadeDeNegocio,
                               NomeDaUnidadeDeNegocio = contrato.IdUnidadeDeNegocio != null && unidades.TryGetValue(contrato.IdUnidadeDeNegocio.Value, out var u) ? u.Nome : null,
                               IdAnoAgricola = contrato.IdAnoAgricola,
                               NomeDoAnoAgricola = contrato.IdAnoAgricola != null && anos.TryGetValue(contrato.IdAnoAgricola.Value, out var a) ? a.Nome : null,
                               IdImovelRural = contrato.IdImovelRural,
                               NomeDoImovel = imovel?.Nome,
                               MatriculaDoImovel = imovel?.Codigo,
                               IdContaCredito = contrato.IdContaCredito,
                               IdSituacaoDoCambio = contrato.IdSituacaoDoCambio,
                               NomeDaCategoria = contrato.Categoria,
                               Garantia = contrato.Garantia,
                               Objeto = contrato.Objeto,
                               TipoDeRecurso = contrato.TipoDeRecurso,
                               DataDaContratacao = contrato.DataDaContratacao,
                               DataVencimento = parcela.DataVencimento,
                               DataPagamento = conta?.DataDePagamento,
                               IdContaAPagar = parcela.IdContaAPagar,
                               TaxaEfetivaDeJuros = contrato.TaxaEfetivaDeJuros,
                               TaxaDeCambioInicial = contrato.TaxaDeCambioInicial,
                               ValorTomado = contrato.ValorTomado,
                               ValorTotalDoInvestimento = contrato.ValorTotalDoInvestimento,
                               ValorPrincipal = parcela.ValorPrincipal,
                               ValorDosJuros = parcela.ValorDosJuros,
                               ValorOutrosAcrescimosEDescontos = parcela.ValorOutrosAcrescimosEDescontos,
                               ValorTotalDaContaAPagar = parcela.ValorPrincipal + parcela.ValorDosJuros + parcela.ValorOutrosAcrescimosEDescontos,
                               ValorPago = conta?.ValorPago ?? 0,
                               ValorPrincipalEmMoedaEstrangeira = parcela.ValorPrincipalEmMoedaEstrangeira,
                               ValorDosJurosEmMoedaEstrangeira = parcela.ValorDosJurosEmMoedaEstrangeira
                           };
            // Executes the deferred query once; the dictionaries captured above serve every row.
            return new Relatorio { Parcelas = parcelas.ToList() };
        }

        /// <summary>
        /// Holds the materialized rows; GeraRelatorio always fills Parcelas with a list, possibly
        /// empty.
        /// </summary>
        public class Relatorio
        {
            public List<ParcelaDeFinanciamentoDBView> Parcelas { get; set; }
        }
    }
}
