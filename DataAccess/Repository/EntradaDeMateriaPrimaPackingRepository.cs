/*
 * Gets, saves and deletes packing raw-material entries by Id. Each method is a direct call into
 * the BasicRepository base's ConsultaPorId, Inclui or Remove.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Packing;

namespace DataAccess.Repository
{
    public class EntradaDeMateriaPrimaPackingRepository : BasicRepository<EntradaDeMateriaPrimaPackingBO>
    {
        public EntradaDeMateriaPrimaPackingRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public EntradaDeMateriaPrimaPackingBO ConsultaEntrada(int id)
        {
            return ConsultaPorId(id);
        }

        public void SalvaEntrada(EntradaDeMateriaPrimaPackingBO entrada)
        {
            Inclui(entrada);
        }

        public void ExcluiEntrada(int id)
        {
            Remove(id);
        }
    }
}
