/*
 * Lists applications of items whose class is DefensivosAgricolas. They come from
 * AplicacoesDeInsumosReader with the application date in the inclusive day range and an optional
 * farm, and are then narrowed to one item when one is given.
 */
using System.Collections.Generic;
using System.Linq;
using Constants.Constants;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Estoques;

namespace DataAccess.Reader
{
    public class RelatorioDeAplicacoesDeDefensivosReader
    {
        /// <summary>As aplicações de defensivos agrícolas do período, da fazenda e do item pedidos (nulos: todos).</summary>
        public List<AplicacaoDeInsumoDTO> ListaAplicacoes(FiltroDoRelatorioDeAplicacoesDeDefensivosDTO filtro)
        {
            filtro = filtro ?? new FiltroDoRelatorioDeAplicacoesDeDefensivosDTO();
            // The ids of those items are collected once into a set, so each application is checked
            // with a single lookup.
            var defensivos = new HashSet<int>(WorkingUnit.GetDb().Banco.Tabela<ItemDeEstoqueBO>().Where(i => i.Classe == ClassesDeEstoque.DefensivosAgricolas).Select(i => i.Id));
            // Date and farm are filtered inside the reader's predicate; item class and item id are
            // filtered afterwards on the returned applications.
            return new AplicacoesDeInsumosReader().Lista((ficha, lavoura) => ficha.DataDaAplicacao >= filtro.DataInicial.Date && ficha.DataDaAplicacao <= filtro.DataFinal.Date
                    && (filtro.IdFazenda == null || ficha.IdFazenda == filtro.IdFazenda))
                .Where(a => defensivos.Contains(a.IdItemDeEstoque) && (filtro.IdItemDeEstoque == null || a.IdItemDeEstoque == filtro.IdItemDeEstoque)).ToList();
        }
    }
}
