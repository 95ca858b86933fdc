using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Estoques;

namespace DataAccess.Repository
{
    /// <summary>
    /// Validação dos saldos: refaz as fichas tocadas pelos movimentos, a partir da data mais antiga
    /// de cada uma, e recusa um saldo que fique negativo.
    /// </summary>
    public class SaldoDeEstoqueRepository
    {
        private readonly Repositorio repositorio;

        public SaldoDeEstoqueRepository() : this(new Repositorio())
        {
        }

        public SaldoDeEstoqueRepository(Repositorio repositorio)
        {
            this.repositorio = repositorio;
        }

        public void Valida(IEnumerable<MovimentoDeEstoqueBO> movimentos)
        {
            foreach (var ficha in movimentos.GroupBy(m => m.Chave))
                repositorio.FichasDeEstoque.ConsultaFicha(ficha.Key, ficha.Min(m => m.Data)).Recalcula();
        }

        public void Valida(MovimentoDeEstoqueBO movimento)
        {
            Valida(new[] { movimento });
        }
    }
}
