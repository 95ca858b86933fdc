/*
 * Lists the grading discounts of each received load of a crop in an agricultural year, across all
 * harvests and origins, ordered by date and then id.
 */
using System.Collections.Generic;
using System.Linq;
using Domain.view;

namespace DataAccess.Reader
{
    public class RelatorioDescontoPorCargaReader
    {
        /// <summary>Os descontos de classificação de cada carga recebida da cultura no ano agrícola, por data.</summary>
        public List<ViewDescontoPorCarga> ConsultaRelatorio(int idCultura, int idAnoAgricola)
        {
            // The discount percentage is the moisture and impurity discounts over the net weight:
            // 450 + 150 kg on 30,000 kg gives 2.00. A zero net weight yields 0 instead of dividing
            // by zero.
            return RomaneioDeEntradaReader.Romaneios.Where(r => r.IdCultura == idCultura && r.IdAnoAgricola == idAnoAgricola).OrderBy(r => r.Data).ThenBy(r => r.Id)
                .Select(r => new ViewDescontoPorCarga
                {
                    IdRomaneioDeEntrada = r.Id, NumeroDoTicket = r.NumeroDoTicket, Data = r.Data, Placa = r.Placa, PesoLiquido = r.PesoLiquido,
                    Umidade = r.Umidade, DescontoDeUmidade = r.DescontoDeUmidade, Impureza = r.Impureza, DescontoDeImpureza = r.DescontoDeImpureza,
                    TotalDeDescontos = r.DescontoDeUmidade + r.DescontoDeImpureza,
                    PercentualDeDesconto = r.PesoLiquido == 0 ? 0 : System.Math.Round((r.DescontoDeUmidade + r.DescontoDeImpureza) * 100 / r.PesoLiquido, 2),
                    PesoLiquidoFinal = r.PesoLiquidoFinal
                }).ToList();
        }
    }
}
