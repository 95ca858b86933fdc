using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.ContabilidadeGerencial;

namespace DataAccess.Repository
{
    public class ClienteFornecedorRepository : BasicRepository<ClienteFornecedorBO>
    {
        public ClienteFornecedorRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public ClienteFornecedorBO Consulta(int id)
        {
            return ConsultaPorId(id);
        }

        public List<ClienteFornecedorBO> ListaClientesFornecedores()
        {
            return Linhas.OrderBy(c => c.Id).ToList();
        }

        public void Salva(ClienteFornecedorBO clienteFornecedor)
        {
            Inclui(clienteFornecedor);
        }
    }
}
