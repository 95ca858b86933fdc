using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.entity;

namespace BusinessObjects.manager
{
    /// <summary>Leitura dos romaneios de carga do banco da unidade de trabalho.</summary>
    public class RomaneioManager
    {
        private static List<Romaneio> Romaneios
        {
            get { return WorkingUnit.GetDb().Banco.Tabela<Romaneio>(); }
        }

        /// <summary>O romaneio, ou null.</summary>
        public Romaneio Consulta(int id)
        {
            return Romaneios.FirstOrDefault(r => r.Id == id);
        }

        /// <summary>Os nomes dos locais de destino já usados, sem repetição, em ordem.</summary>
        public List<string> ListaLocaisDeDestino()
        {
            return Romaneios.Where(r => !string.IsNullOrWhiteSpace(r.NomeDoLocalDeDestino)).Select(r => r.NomeDoLocalDeDestino.Trim()).Distinct().OrderBy(n => n).ToList();
        }
    }
}
