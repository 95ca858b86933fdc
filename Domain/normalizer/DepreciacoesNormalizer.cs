using System;
using System.Linq;
using DataTransfer.DTO;

namespace Domain.normalizer
{
    /// <summary>
    /// Arredonda as depreciações a centavos sem perder centavos: o acumulado de cada mês é
    /// arredondado e o valor do mês passa a ser a diferença entre esse acumulado e o do mês anterior,
    /// de modo que os meses somam o acumulado e o último mês fecha no valor depreciável. Ordena por
    /// item e mês e totaliza.
    /// </summary>
    public static class DepreciacoesNormalizer
    {
        public static void Normalize(DepreciacoesDTO depreciacoes)
        {
            foreach (var depreciacao in depreciacoes.Depreciacoes)
            {
                var anterior = Arredonda(depreciacao.ValorAcumulado - depreciacao.Valor);
                depreciacao.ValorAcumulado = Arredonda(depreciacao.ValorAcumulado);
                depreciacao.Valor = depreciacao.ValorAcumulado - anterior;
                depreciacao.ValorDepreciavel = Arredonda(depreciacao.ValorDepreciavel);
                depreciacao.ValorContabil = depreciacao.ValorDeAquisicao - depreciacao.ValorAcumulado;
            }
            depreciacoes.Depreciacoes = depreciacoes.Depreciacoes.OrderBy(d => d.NomeDoItem).ThenBy(d => d.IdItemDeImobilizado).ThenBy(d => d.Mes).ToList();
            depreciacoes.ValorTotal = depreciacoes.Depreciacoes.Sum(d => d.Valor);
        }

        private static decimal Arredonda(decimal valor)
        {
            return Math.Round(valor, 2, MidpointRounding.AwayFromZero);
        }
    }
}
