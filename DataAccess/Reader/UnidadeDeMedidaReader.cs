/*
 * Lists every unit of measure, active or not, ordered by Nome and reduced to Id, Nome and
 * Abreviatura.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Estoques;

namespace DataAccess.Reader
{
    public class UnidadeDeMedidaReader
    {
        public List<UnidadeDeMedidaDTO> ListaUnidades()
        {
            return WorkingUnit.GetDb().Banco.Tabela<UnidadeDeMedidaBO>()
                .OrderBy(u => u.Nome)
                .Select(u => new UnidadeDeMedidaDTO { Id = u.Id, Nome = u.Nome, Abreviatura = u.Abreviatura })
                .ToList();
        }
    }
}
