/*
 * Stores incoming romaneio records; SalvaRomaneio adds nothing of its own and passes the record to
 * the base Inclui.
 */
using DataAccess.Context;
using Domain.Graos;

namespace DataAccess.Repository
{
    public class RomaneioDeEntradaRepository : BasicRepository<RomaneioDeEntradaBO>
    {
        public RomaneioDeEntradaRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public void SalvaRomaneio(RomaneioDeEntradaBO romaneio)
        {
            Inclui(romaneio);
        }
    }
}
