using DataAccess.Context;
using Domain.Estoques;

namespace DataAccess.Repository
{
    public class OrdemDeServicoRepository : BasicRepository<OrdemDeServicoBO>
    {
        public OrdemDeServicoRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        /// <summary>A ordem de serviço; nula quando não existe.</summary>
        public OrdemDeServicoBO ConsultaOrdem(int id)
        {
            return ConsultaPorId(id);
        }

        public void SalvaOrdem(OrdemDeServicoBO ordem)
        {
            Inclui(ordem);
        }
    }
}
