/*
 * Agricultural year record. When IsEncerrado is set, LancamentoContabilBO.ValidaAnoAgricola
 * refuses entries whose date the repository maps to it.
 */
using System;

namespace Domain.ContabilidadeGerencial
{
    public class AnoAgricolaBO : BasicBO
    {
        public string Nome { get; set; }
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public bool IsEncerrado { get; set; }
        public bool Ativo { get; set; } = true;
    }
}
