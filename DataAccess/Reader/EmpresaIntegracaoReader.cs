/*
 * Lists every company, active or not, sorted by id, with names, CnpjCpf and the active flag for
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
    public class EmpresaIntegracaoReader
    {
        public List<EmpresaIntegracaoDTO> ListaEmpresas()
        {
            // Ativa is not filtered here, so inactive companies are included.
            return WorkingUnit.GetDb().Banco.Tabela<EmpresaBO>().OrderBy(e => e.Id)
                .Select(e => new EmpresaIntegracaoDTO { Id = e.Id, Nome = e.Nome, RazaoSocial = e.RazaoSocial, CnpjCpf = e.CnpjCpf, Ativa = e.Ativa })
                .ToList();
        }
    }
}
