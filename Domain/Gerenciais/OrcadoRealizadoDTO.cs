/*
 * Holds budget versus actual figures per ledger account, one Verba per account with twelve monthly
 * properties for each measure, and derives the difference and percentage columns. Calcula walks
 * every Verba and every month from 1 to 12. It reads and writes through Valor and Define, which
 * build the property name from a prefix plus a two-digit month and reach it by reflection. Calcula
 * must run after both the budgeted and the actual columns are filled, and it overwrites any
 * difference or percentage already stored.
 */
using System.Collections.Generic;

namespace Domain.Gerenciais
{
    /// <summary>Orçado × realizado por conta contábil e mês (01 a 12 = mês do calendário).</summary>
    public class OrcadoRealizadoDTO
    {
        /// <summary>
        /// Starts empty, so Calcula on a report with no accounts does nothing instead of failing on
        /// null.
        /// </summary>
        public List<Verba> Verbas { get; set; } = new List<Verba>();

        /// <summary>Diferença (orçado − realizado) e percentagem realizada (realizado / orçado × 100) de cada mês.</summary>
        public void Calcula()
        {
            foreach (var verba in Verbas)
                for (var mes = 1; mes <= 12; mes++)
                {
                    // For mes = 3 this reads ValorOrcado03.
                    var orcado = verba.Valor("ValorOrcado", mes);
                    var realizado = verba.Valor("ValorRealizado", mes);
                    // Example: budget 200 and actual 150 give a difference of 50; actual above
                    // budget gives a negative difference.
                    verba.Define("ValorDiferenca", mes, orcado - realizado);
                    // Continuing the example, 150 / 200 × 100 = 75.00. A zero budget yields 0 even
                    // when something was spent, which avoids dividing by zero. Results are rounded
                    // to two places with decimal.Round's default midpoint-to-even rule, so 1 / 3 ×
                    // 100 becomes 33.33.
                    verba.Define("PercentagemRealizada", mes, orcado == 0 ? 0 : decimal.Round(realizado / orcado * 100, 2));
                }
        }

        /// <summary>
        /// One account's row, with twelve properties per measure suffixed 01 to 12 so that Valor
        /// and Define can reach them by name.
        /// </summary>
        public class Verba
        {
            public int IdConta { get; set; }
            public string DescricaoDaConta { get; set; }

            public decimal ValorOrcado01 { get; set; }
            public decimal ValorOrcado02 { get; set; }
            public decimal ValorOrcado03 { get; set; }
            public decimal ValorOrcado04 { get; set; }
            public decimal ValorOrcado05 { get; set; }
            public decimal ValorOrcado06 { get; set; }
            public decimal ValorOrcado07 { get; set; }
            public decimal ValorOrcado08 { get; set; }
            public decimal ValorOrcado09 { get; set; }
            public decimal ValorOrcado10 { get; set; }
            public decimal ValorOrcado11 { get; set; }
            public decimal ValorOrcado12 { get; set; }
            public decimal ValorRealizado01 { get; set; }
            public decimal ValorRealizado02 { get; set; }
            public decimal ValorRealizado03 { get; set; }
            public decimal ValorRealizado04 { get; set; }
            public decimal ValorRealizado05 { get; set; }
            public decimal ValorRealizado06 { get; set; }
            public decimal ValorRealizado07 { get; set; }
            public decimal ValorRealizado08 { get; set; }
            public decimal ValorRealizado09 { get; set; }
            public decimal ValorRealizado10 { get; set; }
            public decimal ValorRealizado11 { get; set; }
            public decimal ValorRealizado12 { get; set; }
            public decimal ValorDiferenca01 { get; set; }
            public decimal ValorDiferenca02 { get; set; }
            public decimal ValorDiferenca03 { get; set; }
            public decimal ValorDiferenca04 { get; set; }
            public decimal ValorDiferenca05 { get; set; }
            public decimal ValorDiferenca06 { get; set; }
            public decimal ValorDiferenca07 { get; set; }
            public decimal ValorDiferenca08 { get; set; }
            public decimal ValorDiferenca09 { get; set; }
            public decimal ValorDiferenca10 { get; set; }
            public decimal ValorDiferenca11 { get; set; }
            public decimal ValorDiferenca12 { get; set; }
            public decimal PercentagemRealizada01 { get; set; }
            public decimal PercentagemRealizada02 { get; set; }
            public decimal PercentagemRealizada03 { get; set; }
            public decimal PercentagemRealizada04 { get; set; }
            public decimal PercentagemRealizada05 { get; set; }
            public decimal PercentagemRealizada06 { get; set; }
            public decimal PercentagemRealizada07 { get; set; }
            public decimal PercentagemRealizada08 { get; set; }
            public decimal PercentagemRealizada09 { get; set; }
            public decimal PercentagemRealizada10 { get; set; }
            public decimal PercentagemRealizada11 { get; set; }
            public decimal PercentagemRealizada12 { get; set; }

            /// <summary>
            /// The property name is the prefix followed by the month padded to two digits. A prefix
            /// or month without a matching property makes GetProperty return null, and the call
            /// then throws NullReferenceException. The cast relies on every property reached this
            /// way being decimal.
            /// </summary>
            public decimal Valor(string nome, int mes)
            {
                return (decimal)GetType().GetProperty(nome + mes.ToString("00")).GetValue(this);
            }

            public void Define(string nome, int mes, decimal valor)
            {
                // Uses the same name rule as Valor and writes the value back into the row's own
                // property.
                GetType().GetProperty(nome + mes.ToString("00")).SetValue(this, valor);
            }
        }
    }
}
