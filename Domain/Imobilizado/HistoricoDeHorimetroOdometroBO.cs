using System;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Imobilizado
{
    /// <summary>
    /// As leituras de horímetro (ou odômetro) de um item do imobilizado, com a data de cada uma.
    /// </summary>
    public class HistoricoDeHorimetroOdometroBO
    {
        public ItemDeImobilizadoBO Item { get; set; }

        public List<Leitura> Leituras { get; set; } = new List<Leitura>();

        /// <summary>
        /// Recusa a leitura menor que uma de data anterior ou maior que uma de data posterior
        /// (leituras do mesmo dia não são comparadas).
        /// </summary>
        public void Valida(DateTime data, decimal leitura)
        {
            var anterior = Leituras.Where(l => l.Data.Date < data.Date).OrderByDescending(l => l.Valor).FirstOrDefault();
            if (anterior != null && leitura < anterior.Valor)
                throw new InvalidOperationException(string.Format("A leitura do horímetro do item {0} em {1:dd/MM/yyyy} ({2}) é menor que a de {3:dd/MM/yyyy} ({4})!",
                    Item.Id, data, leitura, anterior.Data, anterior.Valor));

            var posterior = Leituras.Where(l => l.Data.Date > data.Date).OrderBy(l => l.Valor).FirstOrDefault();
            if (posterior != null && leitura > posterior.Valor)
                throw new InvalidOperationException(string.Format("A leitura do horímetro do item {0} em {1:dd/MM/yyyy} ({2}) é maior que a de {3:dd/MM/yyyy} ({4})!",
                    Item.Id, data, leitura, posterior.Data, posterior.Valor));
        }

        public class Leitura
        {
            public DateTime Data { get; set; }
            public decimal Valor { get; set; }
        }
    }
}
