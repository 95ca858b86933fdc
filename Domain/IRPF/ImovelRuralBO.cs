using System;
using System.Collections.Generic;
using System.Linq;

namespace Domain.IRPF
{
    /// <summary>
    /// Imóvel rural do produtor: código no LCDPR, empresa dona e contratos de exploração por outras empresas.
    /// </summary>
    public class ImovelRuralBO : BasicBO
    {
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public int IdEmpresa { get; set; }
        public bool IsHabilitadoParaLancamentos { get; set; }
        public List<Exploracao> Exploracoes { get; set; } = new List<Exploracao>();

        public bool IsPertenceA(int idEmpresa)
        {
            return IdEmpresa == idEmpresa;
        }

        /// <summary>Verdadeiro quando a empresa tem um contrato de exploração do imóvel em vigor na data.</summary>
        public bool IsExploradoPor(int idEmpresa, DateTime data)
        {
            return Exploracoes.Any(e => e.IdEmpresa == idEmpresa && e.DataInicial <= data.Date && (e.DataFinal == null || data.Date <= e.DataFinal));
        }

        public class Exploracao
        {
            public int IdEmpresa { get; set; }
            public DateTime DataInicial { get; set; }
            public DateTime? DataFinal { get; set; }
        }
    }
}
