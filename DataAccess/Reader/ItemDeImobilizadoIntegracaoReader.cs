/*
 * Lists every fixed-asset item, active or not, sorted by id, with its company and active flag for
 * integration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Imobilizado;

namespace DataAccess.Reader
{
    public class ItemDeImobilizadoIntegracaoReader
    {
        public List<ItemDeImobilizadoIntegracaoDTO> ListaItens()
        {
            return WorkingUnit.GetDb().Banco.Tabela<ItemDeImobilizadoBO>().OrderBy(i => i.Id)
                .Select(i => new ItemDeImobilizadoIntegracaoDTO { Id = i.Id, Nome = i.Nome, IdEmpresa = i.IdEmpresa, Ativo = i.Ativo })
                .ToList();
        }
    }
}
