/*
 * Fetches product classifications by Id and deletes several at once.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Graos;

namespace DataAccess.Repository
{
    public class ClassificacaoDeProdutoRepository : BasicRepository<ClassificacaoDeProdutoBO>
    {
        public ClassificacaoDeProdutoRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public ClassificacaoDeProdutoBO Consulta(int id)
        {
            return ConsultaPorId(id);
        }

        public void Exclui(IEnumerable<int> ids)
        {
            // Rows whose Id is not in ids stay, and an empty ids removes nothing.
            Tabela.RemoveAll(c => ids.Contains(c.Id));
        }
    }
}
