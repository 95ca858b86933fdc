/*
 * Saves, deletes and looks up supplier advances, including the advance tied to a fuel fill.
 */
using System.Linq;
using DataAccess.Context;
using Domain.Financeiro;

namespace DataAccess.Repository
{
    public class AdiantamentoAFornecedorRepository : BasicRepository<AdiantamentoAFornecedorBO>
    {
        public AdiantamentoAFornecedorRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        /// <summary>O adiantamento gerado pelo abastecimento, ou null.</summary>
        public AdiantamentoAFornecedorBO ConsultaAdiantamentoVinculadoAAbastecimentoDeCombustivel(int idAbastecimento)
        {
            // Only the first match is returned; any further advance with the same fill Id is not
            // reached.
            return Linhas.FirstOrDefault(a => a.IdAbastecimentoDeCombustivel == idAbastecimento);
        }

        public void Salva(AdiantamentoAFornecedorBO adiantamento)
        {
            Inclui(adiantamento);
        }

        public void Exclui(int id)
        {
            Remove(id);
        }
    }
}
