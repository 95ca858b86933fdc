/*
 * Reads packing production orders for a tree (packing house → year → month, with order counts) and
 * for the lists at each tree level. It also reads a single order together with its confirmed
 * pallets. The three ListaOrdens overloads narrow the same predicate and share Lista, which sorts
 * by date and then by Id and maps with ParaDTO.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Packing;

namespace DataAccess.Reader
{
    public class OrdensDeProducaoPackingReader
    {
        /// <summary>Packing house, ano e mês das ordens de produção, com o número de ordens de cada mês.</summary>
        public List<ArvoreDeOrdensDeProducaoPackingDTO> ListaArvore()
        {
            var banco = WorkingUnit.GetDb().Banco;
            // A packing house Id that has orders but is not registered gets a null Nome.
            var packings = banco.Tabela<PackingHouseBO>().ToDictionary(p => p.Id);
            return banco.Tabela<OrdemDeProducaoPackingBO>()
                .GroupBy(o => o.IdPackingHouse)
                .OrderBy(g => g.Key)
                .Select(g => new ArvoreDeOrdensDeProducaoPackingDTO
                {
                    IdPackingHouse = g.Key,
                    Nome = packings.TryGetValue(g.Key, out var packing) ? packing.Nome : null,
                    Anos = g.GroupBy(o => o.Data.Year).OrderBy(a => a.Key).Select(a => new ArvoreDeOrdensDeProducaoPackingDTO.AnoDTO
                    {
                        Ano = a.Key,
                        Meses = a.GroupBy(o => o.Data.Month).OrderBy(m => m.Key).Select(m => new ArvoreDeOrdensDeProducaoPackingDTO.MesDTO { Mes = m.Key, Ordens = m.Count() }).ToList()
                    }).ToList()
                })
                .ToList();
        }

        public List<OrdemDeProducaoPackingDTO> ListaOrdens(int idPacking)
        {
            return Lista(o => o.IdPackingHouse == idPacking);
        }

        public List<OrdemDeProducaoPackingDTO> ListaOrdens(int idPacking, int ano)
        {
            return Lista(o => o.IdPackingHouse == idPacking && o.Data.Year == ano);
        }

        public List<OrdemDeProducaoPackingDTO> ListaOrdens(int idPacking, int ano, int mes)
        {
            // Ano and mes are matched against DateTime.Year and DateTime.Month, so mes runs from 1
            // to 12.
            return Lista(o => o.IdPackingHouse == idPacking && o.Data.Year == ano && o.Data.Month == mes);
        }

        /// <summary>A ordem com as notas fiscais de saída e os pallets de entrega confirmada; null quando não existe.</summary>
        public OrdemDeProducaoPackingDTO ConsultaOrdem(int idOrdem)
        {
            var ordem = WorkingUnit.GetDb().Banco.Tabela<OrdemDeProducaoPackingBO>().FirstOrDefault(o => o.Id == idOrdem);
            if (ordem == null)
                return null;
            var dto = ParaDTO(ordem);
            // Only this order's pallets that have a confirmation date are kept, ordered by pallet
            // number.
            dto.PalletsConfirmados = WorkingUnit.GetDb().Banco.Tabela<PalletDaProducaoPackingBO>()
                .Where(p => p.IdOrdemDeProducao == idOrdem && p.DataDaConfirmacao != null)
                .OrderBy(p => p.NumeroDoPallet)
                .Select(p => PalletDaProducaoPackingReader.ParaDTO(p, false))
                .ToList();
            return dto;
        }

        /// <summary>
        /// The filter is a Func rather than an expression, so it is applied in memory over the
        /// whole table.
        /// </summary>
        private static List<OrdemDeProducaoPackingDTO> Lista(System.Func<OrdemDeProducaoPackingBO, bool> filtro)
        {
            return WorkingUnit.GetDb().Banco.Tabela<OrdemDeProducaoPackingBO>().Where(filtro).OrderBy(o => o.Data).ThenBy(o => o.Id).Select(ParaDTO).ToList();
        }

        private static OrdemDeProducaoPackingDTO ParaDTO(OrdemDeProducaoPackingBO ordem)
        {
            return new OrdemDeProducaoPackingDTO
            {
                Id = ordem.Id,
                IdPackingHouse = ordem.IdPackingHouse,
                Data = ordem.Data,
                IdFichaTecnica = ordem.IdFichaTecnica,
                Observacao = ordem.Observacao,
                NotasFiscaisDeSaida = ordem.IdsNotasFiscaisDeSaida.Select(id => new IdentificadorDTO { Id = id }).ToList()
            };
        }
    }
}
