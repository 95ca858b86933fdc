/*
 * Stores MDF-e manifests and reports the highest manifest number used by a state registration.
 */
using System.Linq;
using DataAccess.Context;
using Domain.Vendas;
using Infra.TypeExtension;

namespace DataAccess.Repository
{
    public class MDFeRepository : BasicRepository<MDFeBO>
    {
        public MDFeRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public MDFeBO ConsultaMDFe(int id)
        {
            return ConsultaPorId(id);
        }

        /// <summary>O maior número de manifesto da inscrição estadual, ou 0.</summary>
        public int ConsultaNumeroDoUltimoManifesto(int idInscricaoEstadual)
        {
            // Numbers are strings: blank ones are skipped and the rest are converted with ToInt
            // before Max. So "12" beats "9", and 0 comes back when none exist.
            return Linhas.Where(m => m.IdInscricaoEstadual == idInscricaoEstadual && !string.IsNullOrWhiteSpace(m.NumeroDoManifesto)).Select(m => m.NumeroDoManifesto.ToInt()).DefaultIfEmpty(0).Max();
        }

        public void SalvaMDFe(MDFeBO mdfe)
        {
            Inclui(mdfe);
        }

        public void ExcluiMDFe(int id)
        {
            Remove(id);
        }
    }
}
