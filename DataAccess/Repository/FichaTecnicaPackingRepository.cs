/*
 * Stores packing technical sheets with their packagings. SalvaFicha passes the sheet to Inclui,
 * then gives each packaging at Id 0 the next Id after the largest one across all stored sheets.
 * Sheets are listed by Id and deleted by Id.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Packing;

namespace DataAccess.Repository
{
    /// <summary>Fichas técnicas gravadas inteiras, com as suas embalagens.</summary>
    public class FichaTecnicaPackingRepository : BasicRepository<FichaTecnicaPackingBO>
    {
        public FichaTecnicaPackingRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public FichaTecnicaPackingBO ConsultaFicha(int id)
        {
            return ConsultaPorId(id);
        }

        /// <summary>Inclui a ficha e dá Id às embalagens novas.</summary>
        public void SalvaFicha(FichaTecnicaPackingBO ficha)
        {
            Inclui(ficha);
            // For int, DefaultIfEmpty() yields 0, so the first packaging ever gets 1. The largest
            // Id is taken after Inclui.
            var ultimoId = Tabela.SelectMany(f => f.Embalagens).Select(e => e.Id).DefaultIfEmpty().Max();
            foreach (var embalagem in ficha.Embalagens.Where(e => e.Id == 0))
                embalagem.Id = ++ultimoId;
        }

        public List<FichaTecnicaPackingBO> ListaFichas(List<int> ids)
        {
            // Ids with no stored sheet are skipped without error.
            return Linhas.Where(f => ids.Contains(f.Id)).ToList();
        }

        public void ExcluiFicha(int id)
        {
            Remove(id);
        }
    }
}
