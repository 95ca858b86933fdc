using System.Linq;
using DataAccess.Context;
using Domain.Estoques;
using Domain.Graos;

namespace DataAccess.Repository
{
    public class CustoEstimadoDeProdutoAgricolaRepository : BasicRepository<CustoEstimadoDeProdutoAgricolaBO>
    {
        public CustoEstimadoDeProdutoAgricolaRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        /// <summary>O custo estimado do produto no ano agrícola e safra, ou null.</summary>
        public CustoEstimadoDeProdutoAgricolaBO ConsultaCusto(int idItemDeEstoque, int idAnoAgricola, string safra)
        {
            return Linhas.FirstOrDefault(c => c.IdItemDeEstoque == idItemDeEstoque && c.IdAnoAgricola == idAnoAgricola && c.Safra == safra);
        }

        /// <summary>
        /// Cria o custo estimado do ano agrícola e safra de cada produto agrícola que ainda não o tem,
        /// com o custo unitário do ano agrícola mais recente do produto (zero quando não há).
        /// </summary>
        public void CriaPool(int idAnoAgricola, string safra)
        {
            var produtos = WorkingUnit.GetDb().Banco.Tabela<ItemDeEstoqueBO>().Where(i => i.IsProdutoAgricola).Select(i => i.Id).ToList();
            foreach (var idItem in produtos.Where(i => ConsultaCusto(i, idAnoAgricola, safra) == null))
            {
                var anterior = Tabela.Where(c => c.IdItemDeEstoque == idItem && c.CustoUnitario != 0).OrderByDescending(c => c.IdAnoAgricola).FirstOrDefault();
                Inclui(new CustoEstimadoDeProdutoAgricolaBO { IdItemDeEstoque = idItem, IdAnoAgricola = idAnoAgricola, Safra = safra, CustoUnitario = anterior?.CustoUnitario ?? 0 });
            }
        }
    }
}
