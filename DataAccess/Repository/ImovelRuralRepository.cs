/*
 * Reads rural properties by Id through the base repository's ConsultaPorId, with no other rule of
 * its own.
 */
using DataAccess.Context;
using Domain.IRPF;

namespace DataAccess.Repository
{
    public class ImovelRuralRepository : BasicRepository<ImovelRuralBO>
    {
        public ImovelRuralRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        /// <summary>O imóvel, ou null.</summary>
        public ImovelRuralBO ConsultaImovel(int id)
        {
            return ConsultaPorId(id);
        }
    }
}
