/*
 * Lists active suppliers sorted by name, with trade name, tax ids, city and state, for
 * integration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;

namespace DataAccess.Reader
{
    public class FornecedorIntegracaoReader
    {
        public List<FornecedorIntegracaoDTO> ListaFornecedoresAtivos()
        {
            // A row must be both a supplier and active. A missing municipality or state leaves
            // Cidade or Estado null instead of throwing.
            return WorkingUnit.GetDb().Banco.Tabela<ClienteFornecedorBO>().Where(c => c.IsFornecedor && c.Ativo).OrderBy(c => c.Nome)
                .Select(c => new FornecedorIntegracaoDTO { Id = c.Id, Nome = c.Nome, NomeFantasia = c.NomeFantasia, CnpjCpf = c.CnpjCpf, InscricaoEstadual = c.InscricaoEstadual, Cidade = c.Municipio?.Nome, Estado = c.Municipio?.Estado?.Sigla })
                .ToList();
        }
    }
}
