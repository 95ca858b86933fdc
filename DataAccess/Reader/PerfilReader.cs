/*
 * Returns every profile as an id and name DTO, ordered by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Administracao;

namespace DataAccess.Reader
{
    public class PerfilReader
    {
        public List<PerfilDTO> ListaPerfis()
        {
            return WorkingUnit.GetDb().Banco.Tabela<PerfilBO>().OrderBy(p => p.Id).Select(p => new PerfilDTO { Id = p.Id, Nome = p.Nome }).ToList();
        }
    }
}
