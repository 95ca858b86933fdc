/*
 * Stores and finds fuel fills through the BasicRepository base: by Id, by source system and
 * external Id, by date range or by fixed-asset item. Saving, bulk insert and deletion pass
 * straight to the base's Inclui and Remove.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Frota;

namespace DataAccess.Repository
{
    public class AbastecimentoDeCombustivelRepository : BasicRepository<AbastecimentoDeCombustivelBO>
    {
        public AbastecimentoDeCombustivelRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public AbastecimentoDeCombustivelBO ConsultaAbastecimento(int id)
        {
            return ConsultaPorId(id);
        }

        /// <summary>O abastecimento importado de um sistema externo, ou null.</summary>
        public AbastecimentoDeCombustivelBO ConsultaAbastecimento(string origem, string idExterno)
        {
            // Origem and idExterno must both match exactly; the first match is returned.
            return Linhas.FirstOrDefault(a => a.Origem == origem && a.IdExterno == idExterno);
        }

        public List<AbastecimentoDeCombustivelBO> ListaAbastecimentos(System.DateTime dataInicial, System.DateTime dataFinal)
        {
            // Both bounds are inclusive and compared with their time part, so a dataFinal at
            // midnight leaves out fills later that same day. Ties on DataReferencia are ordered by
            // Id.
            return Linhas.Where(a => a.DataReferencia >= dataInicial && a.DataReferencia <= dataFinal).OrderBy(a => a.DataReferencia).ThenBy(a => a.Id).ToList();
        }

        public IEnumerable<AbastecimentoDeCombustivelBO> ListaAbastecimentosRelacionadosAoItemDeImobilizado(int idItem)
        {
            // Materialized with ToList, so later inserts or removals do not change the returned
            // sequence.
            return Linhas.Where(a => a.IdItemDeImobilizado == idItem).ToList();
        }

        public void SalvaAbastecimento(AbastecimentoDeCombustivelBO abastecimento)
        {
            Inclui(abastecimento);
        }

        public void IncluiAbastecimentos(List<AbastecimentoDeCombustivelBO> abastecimentos)
        {
            // Each fill goes through Inclui in list order.
            abastecimentos.ForEach(Inclui);
        }

        public void ExcluiAbastecimento(int id)
        {
            Remove(id);
        }
    }
}
