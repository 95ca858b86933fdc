/*
 * Reads, saves and deletes TabelaDeClassificacaoDeGraosBO rows by Id, each method a direct
 * pass-through to ConsultaPorId, Inclui or Remove, so any checks belong to the caller.
 */
using DataAccess.Context;
using Domain.Graos;

namespace DataAccess.Repository
{
    public class TabelaDeClassificacaoDeGraosRepository : BasicRepository<TabelaDeClassificacaoDeGraosBO>
    {
        public TabelaDeClassificacaoDeGraosRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        /// <summary>A tabela, ou null.</summary>
        public TabelaDeClassificacaoDeGraosBO ConsultaTabela(int id)
        {
            return ConsultaPorId(id);
        }

        public void SalvaTabela(TabelaDeClassificacaoDeGraosBO tabela)
        {
            Inclui(tabela);
        }

        public void ExcluiTabela(int id)
        {
            Remove(id);
        }
    }
}
