/*
 * Reads received loads (romaneios de entrada) straight from the table that
 * WorkingUnit.GetDb().Banco.Tabela returns, and turns them into DTOs. The Romaneios property and
 * ParaDTO are internal so RomaneiosReader can filter the same table and map its rows the same way.
 * ConsultaIds links incoming cooperative tickets to loads already recorded here.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Graos;

namespace DataAccess.Reader
{
    public class RomaneioDeEntradaReader
    {
        /// <summary>
        /// Fetched from the working unit on every access; nothing is cached in this class.
        /// </summary>
        internal static List<RomaneioDeEntradaBO> Romaneios
        {
            get { return WorkingUnit.GetDb().Banco.Tabela<RomaneioDeEntradaBO>(); }
        }

        /// <summary>A carga recebida, ou null.</summary>
        public RomaneioDeEntradaDTO ConsultaRomaneio(int id)
        {
            var romaneio = Romaneios.FirstOrDefault(r => r.Id == id);
            return romaneio == null ? null : ParaDTO(romaneio);
        }

        /// <summary>Preenche o Id de cada romaneio da cooperativa já recebido aqui (pelo número do ticket); os demais ficam com 0.</summary>
        public void ConsultaIds(IEnumerable<RomaneioAgrariaDTO> romaneios)
        {
            // Null or empty tickets are skipped. Grouping keeps duplicate tickets from breaking
            // ToDictionary: if Ids 4 and 9 both carry ticket 123, the first row in table order
            // wins, so 123 maps to 4.
            var porTicket = Romaneios.Where(r => !string.IsNullOrEmpty(r.NumeroDoTicket)).GroupBy(r => r.NumeroDoTicket).ToDictionary(g => g.Key, g => g.First().Id);
            // The incoming ticket is trimmed before the lookup, so " 123 " also finds Id 4; a null
            // or unknown ticket sets Id to 0.
            foreach (var romaneio in romaneios)
                romaneio.Id = romaneio.NumeroDoTicket != null && porTicket.TryGetValue(romaneio.NumeroDoTicket.Trim(), out var id) ? id : 0;
        }

        /// <summary>
        /// A plain field-by-field copy; weights and discounts are taken as stored on the BO, not
        /// recomputed.
        /// </summary>
        internal static RomaneioDeEntradaDTO ParaDTO(RomaneioDeEntradaBO r)
        {
            return new RomaneioDeEntradaDTO
            {
                Id = r.Id, NumeroDoTicket = r.NumeroDoTicket, Data = r.Data, IdAnoAgricola = r.IdAnoAgricola, Safra = r.Safra, IdCultura = r.IdCultura,
                IdItemDeEstoque = r.IdItemDeEstoque, IdLocalDeArmazenagem = r.IdLocalDeArmazenagem, IdLote = r.IdLote, TipoDeOrigem = r.TipoDeOrigem,
                Placa = r.Placa, NomeDoMotorista = r.NomeDoMotorista, PesoBruto = r.PesoBruto, Tara = r.Tara, Umidade = r.Umidade, Impureza = r.Impureza,
                IdTabelaDeClassificacao = r.IdTabelaDeClassificacao, IdClassificacaoDeProduto = r.IdClassificacaoDeProduto, ValorLiquidoFrete = r.ValorLiquidoFrete,
                PesoLiquido = r.PesoLiquido, DescontoDeUmidade = r.DescontoDeUmidade, DescontoDeImpureza = r.DescontoDeImpureza, PesoLiquidoFinal = r.PesoLiquidoFinal
            };
        }
    }
}
