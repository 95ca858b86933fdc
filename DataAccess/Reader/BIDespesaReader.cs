/*
 * Flattens supplier purchase notes into BI rows, one per debit entry of each item, ordered by
 * entry date and then note Id. Company, supplier, account, cost centre and business unit names
 * come from dictionaries loaded before the query. An id missing from its dictionary leaves that
 * name null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataAccess.DBView;
using Domain.Compras;
using Domain.ContabilidadeGerencial;

namespace DataAccess.Reader
{
    /// <summary>As despesas das notas fiscais de fornecedores: uma linha por partida de débito de cada item.</summary>
    public class BIDespesaReader
    {
        public List<BIDespesaDBView> ListaDespesas()
        {
            var banco = WorkingUnit.GetDb().Banco;
            var empresas = banco.Tabela<EmpresaBO>().ToDictionary(e => e.Id);
            var fornecedores = banco.Tabela<ClienteFornecedorBO>().ToDictionary(f => f.Id);
            var contas = banco.Tabela<ContaContabilBO>().ToDictionary(c => c.Id);
            var centros = banco.Tabela<CentroDeCustoBO>().ToDictionary(c => c.Id);
            var unidades = banco.Tabela<UnidadeDeNegocioBO>().ToDictionary(u => u.Id);
            return (from nota in banco.Tabela<NotaFiscalDeCompraBO>()
                    from item in nota.Itens
                    from debito in item.Debitos
                    orderby nota.DataDeEntrada, nota.Id
                    select new BIDespesaDBView
                    {
                        // Classificacao and ContaContabil share one lookup: c is set by
                        // TryGetValue and is null when the account is absent. Cost centre and
                        // business unit are looked up only when the debit carries those optional
                        // ids. A note with no items, or an item with no debits, yields no rows.
                        IdNotaFiscal = nota.Id,
                        DataDeEntrada = nota.DataDeEntrada,
                        NumeroNotaFiscal = nota.NumeroNotaFiscal,
                        Empresa = empresas.TryGetValue(nota.IdEmpresa, out var e) ? e.Nome : null,
                        Fornecedor = fornecedores.TryGetValue(nota.IdFornecedor, out var f) ? f.Nome : null,
                        Produto = item.Especificacoes,
                        Classificacao = contas.TryGetValue(debito.IdContaContabil, out var c) ? c.Classificacao : null,
                        ContaContabil = c?.Nome,
                        CentroDeCusto = debito.IdCentroDeCustos != null && centros.TryGetValue(debito.IdCentroDeCustos.Value, out var cc) ? cc.Nome : null,
                        UnidadeDeNegocio = debito.IdUnidadeDeNegocio != null && unidades.TryGetValue(debito.IdUnidadeDeNegocio.Value, out var u) ? u.Nome : null,
                        Valor = debito.Valor
                    }).ToList();
        }
    }
}
