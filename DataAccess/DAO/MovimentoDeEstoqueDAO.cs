using System.Linq;
using DataAccess.Context;
using Domain.Estoques;

namespace DataAccess.DAO
{
    /// <summary>Movimentos de estoque do banco da unidade de trabalho, lidos e excluídos por documento de origem.</summary>
    public class MovimentoDeEstoqueDAO
    {
        private readonly Repositorio repositorio = new Repositorio();

        public MovimentoDeEstoqueBO Consulta(string origem, int idOrigem)
        {
            return repositorio.MovimentosDeEstoque.Consulta(origem, idOrigem);
        }

        /// <summary>Exclui o movimento e refaz a ficha a partir da sua data, revalorizando as saídas seguintes.</summary>
        public void Exclui(MovimentoDeEstoqueBO movimento)
        {
            repositorio.MovimentosDeEstoque.ExcluiMovimento(movimento.Id);
            repositorio.FichasDeEstoque.ConsultaFicha(movimento.Chave, movimento.Data).Recalcula();
            repositorio.SubmitChanges();
        }
    }
}
