using System.Collections.Generic;
using System.Linq;

namespace Constants.VO
{
    /// <summary>Origem da mercadoria na NF-e (0 nacional ... 8 nacional com conteúdo de importação acima de 70%).</summary>
    public class OrigemDeMercadoriaVO
    {
        public string Codigo { get; private set; }

        public static IEnumerable<OrigemDeMercadoriaVO> Origens()
        {
            return Enumerable.Range(0, 9).Select(i => new OrigemDeMercadoriaVO { Codigo = i.ToString() }).ToList();
        }
    }
}
