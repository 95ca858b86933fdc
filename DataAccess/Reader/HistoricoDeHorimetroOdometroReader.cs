/*
 * Returns the hour-meter or odometer readings of one fixed-asset item, joining the item's name
 * from the table with its history from the repository.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataAccess.Repository;
using DataTransfer.DTO;
using Domain.Imobilizado;

namespace DataAccess.Reader
{
    public class HistoricoDeHorimetroOdometroReader
    {
        /// <summary>As leituras do item, por data; nulo quando o item não existe.</summary>
        public HistoricoDeHorimetroOdometroDTO ConsultaHistorico(int idItemDeImobilizado)
        {
            var item = WorkingUnit.GetDb().Banco.Tabela<ItemDeImobilizadoBO>().FirstOrDefault(i => i.Id == idItemDeImobilizado);
            // Stops with null for an unknown item before the repository is called.
            if (item == null)
                return null;
            // Asks for one id only and takes the first history returned, if any.
            var historico = new HistoricoDeHorimetroOdometroRepository().ListaHistoricos(new List<int> { idItemDeImobilizado }).FirstOrDefault();
            return new HistoricoDeHorimetroOdometroDTO
            {
                IdItemDeImobilizado = item.Id,
                NomeDoItem = item.Nome,
                Leituras = historico == null ? new List<HistoricoDeHorimetroOdometroDTO.LeituraDTO>()
                    : historico.Leituras.Select(l => new HistoricoDeHorimetroOdometroDTO.LeituraDTO { Data = l.Data, Valor = l.Valor }).ToList()
            };
        }
    }
}
