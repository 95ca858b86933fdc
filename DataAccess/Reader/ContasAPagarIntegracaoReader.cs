/*
 * Lists every account payable for integration, ordered by due date and then Id. Company and
 * supplier names and the supplier's CNPJ/CPF come from dictionaries loaded once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.Financeiro;

namespace DataAccess.Reader
{
    public class ContasAPagarIntegracaoReader
    {
        public List<ContaAPagarIntegracaoDTO> ListaContasAPagar()
        {
            var banco = WorkingUnit.GetDb().Banco;
            var empresas = banco.Tabela<EmpresaBO>().ToDictionary(e => e.Id);
            var fornecedores = banco.Tabela<ClienteFornecedorBO>().ToDictionary(f => f.Id);
            // An unknown supplier leaves f null, so both its name and CnpjCpfDoFornecedor are
            // null. Saldo is the open amount: a value of 500 with 200 paid gives 300.
            return banco.Tabela<ContaAPagarBO>().OrderBy(c => c.DataDeVencimento).ThenBy(c => c.Id)
                .Select(c => new ContaAPagarIntegracaoDTO
                {
                    Id = c.Id, IdEmpresa = c.IdEmpresa, Empresa = empresas.TryGetValue(c.IdEmpresa, out var e) ? e.Nome : null,
                    IdFornecedor = c.IdFornecedor, Fornecedor = fornecedores.TryGetValue(c.IdFornecedor, out var f) ? f.Nome : null,
                    CnpjCpfDoFornecedor = f?.CnpjCpf, NumeroDocumento = c.NumeroDocumento, Historico = c.Historico,
                    DataDeEmissao = c.DataDeEmissao, DataDeVencimento = c.DataDeVencimento, Valor = c.Valor, ValorPago = c.ValorPago, Saldo = c.Valor - c.ValorPago
                })
                .ToList();
        }
    }
}
