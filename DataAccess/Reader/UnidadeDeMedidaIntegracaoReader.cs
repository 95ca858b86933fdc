/*
 * Lists only the active units of measure, ordered by Nome and reduced to Id, Nome and Abreviatura.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Estoques;

namespace DataAccess.Reader
{
    public class UnidadeDeMedidaIntegracaoReader
    {
        public List<UnidadeDeMedidaIntegracaoDTO> ListaUnidadesDeMedidaAtivas()
        {
            // Units with IsAtiva false are left out, unlike UnidadeDeMedidaReader.ListaUnidades.
            return WorkingUnit.GetDb().Banco.Tabela<UnidadeDeMedidaBO>().Where(u => u.IsAtiva).OrderBy(u => u.Nome)
                .Select(u => new UnidadeDeMedidaIntegracaoDTO { Id = u.Id, Nome = u.Nome, Abreviatura = u.Abreviatura })
                .ToList();
        }
    }
}
