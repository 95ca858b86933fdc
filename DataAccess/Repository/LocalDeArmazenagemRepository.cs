using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Estoques;

namespace DataAccess.Repository
{
    public class LocalDeArmazenagemRepository : BasicRepository<LocalDeArmazenagemBO>
    {
        public LocalDeArmazenagemRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public LocalDeArmazenagemBO ConsultaLocal(int id)
        {
            return ConsultaPorId(id);
        }

        /// <summary>Os locais que o usuário da sessão pode usar: os sem restrição e os que o nomeiam.</summary>
        public IEnumerable<int> ListaIdsDosLocaisPermitidos()
        {
            var idUsuario = SessionController.GetSession(WorkingUnit.SessionId)?.Usuario.Id;
            return Tabela.Where(l => l.IdsUsuarios == null || l.IdsUsuarios.Count == 0 || (idUsuario != null && l.IdsUsuarios.Contains(idUsuario.Value))).Select(l => l.Id).ToList();
        }
    }
}
