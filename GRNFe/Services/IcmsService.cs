using System;

namespace GRNFe.Services
{
    /// <summary>Cálculos do ICMS para a NF-e.</summary>
    public class IcmsService
    {
        /// <summary>Margem de valor agregado em %: (base do ICMS ST / base do ICMS - 1) x 100; 0 sem base do ICMS.</summary>
        public decimal CalculaPercentualDeMargemDeValorAgregado(decimal valorBcIcms, decimal valorBcIcmsSt)
        {
            if (valorBcIcms == 0)
                return 0;
            return Math.Round((valorBcIcmsSt / valorBcIcms - 1) * 100, 2);
        }
    }
}
