/*
 * Reads a Romaneio by Id and saves one, both by handing the call directly to ConsultaPorId and
 * Inclui of the base repository.
 */
using DataAccess.Context;
using Domain.entity;

namespace DataAccess.Repository
{
    public class RomaneioRepository : BasicRepository<Romaneio>
    {
        public RomaneioRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public Romaneio Consulta(int id)
        {
            return ConsultaPorId(id);
        }

        public void SalvaRomaneio(Romaneio romaneio)
        {
            Inclui(romaneio);
        }
    }
}
