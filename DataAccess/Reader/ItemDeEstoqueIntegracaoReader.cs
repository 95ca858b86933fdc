/*
 * Lists active stock items sorted by name for integration, adding the abbreviation of their unit
 * of measure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Estoques;

namespace DataAccess.Reader
{
    public class ItemDeEstoqueIntegracaoReader
    {
        public List<ItemDeEstoqueIntegracaoDTO> ListaItensDeEstoqueAtivos()
        {
            // Units are loaded once into a dictionary so each item lookup is direct.
            var unidades = WorkingUnit.GetDb().Banco.Tabela<UnidadeDeMedidaBO>().ToDictionary(u => u.Id);
            return WorkingUnit.GetDb().Banco.Tabela<ItemDeEstoqueBO>().Where(i => i.Ativo).OrderBy(i => i.Nome)
                .Select(i => new ItemDeEstoqueIntegracaoDTO
                {
                    Id = i.Id, Nome = i.Nome, Classe = i.Classe, IdUnidadeDeMedida = i.IdUnidadeDeMedida, GTIN = i.GTIN,
                    UnidadeDeMedida = i.IdUnidadeDeMedida != null && unidades.TryGetValue(i.IdUnidadeDeMedida.Value, out var u) ? u.Abreviatura : null
                })
                .ToList();
        }
    }
}
