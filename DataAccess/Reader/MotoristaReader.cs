/*
 * Builds the driver list from received-load romaneios and from Romaneio records. Names are
 * grouped, and each driver gets their distinct plates and a count of loads.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.entity;

namespace DataAccess.Reader
{
    public class MotoristaReader
    {
        /// <summary>Os motoristas das cargas recebidas e dos romaneios, com as suas placas e o número de cargas.</summary>
        public List<MotoristaDTO> ListaMotoristas()
        {
            var cargas = RomaneioDeEntradaReader.Romaneios.Select(r => new { Nome = r.NomeDoMotorista, r.Placa })
                .Concat(WorkingUnit.GetDb().Banco.Tabela<Romaneio>().Select(r => new { Nome = r.NomeDoMotorista, r.Placa }))
                .Where(c => !string.IsNullOrWhiteSpace(c.Nome));
            // Names are trimmed and upper-cased before grouping, so "joão " and "JOÃO" become one
            // driver, and the normalised key is returned as Nome. Loads with a blank plate still
            // count toward NumeroDeCargas but add no plate.
            return cargas.GroupBy(c => c.Nome.Trim().ToUpperInvariant()).OrderBy(g => g.Key).Select(g => new MotoristaDTO
            {
                Nome = g.Key,
                Placas = g.Where(c => !string.IsNullOrWhiteSpace(c.Placa)).Select(c => c.Placa.Trim().ToUpperInvariant()).Distinct().OrderBy(p => p).ToList(),
                NumeroDeCargas = g.Count()
            }).ToList();
        }
    }
}
