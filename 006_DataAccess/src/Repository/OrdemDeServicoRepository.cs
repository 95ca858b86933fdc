using System.Collections.Generic;
using System.Linq;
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

        public List<OrdemDeServicoBO.MaquinaBO> ListaMaquinasRelacionadasAItemDeImobilizado(int idItemDeImobilizado)
        {
            return Tabela.SelectMany(o => o.Maquinas).Where(m => m.IdItemDeImobilizado == idItemDeImobilizado).ToList();
        }

        public List<OrdemDeServicoBO.ApontamentoBO> ListaApontamentosRelacionadosAItemDeImobilizado(int idItemDeImobilizado)
        {
            return WorkingUnit.GetDb().Banco.Tabela<OrdemDeServicoBO.ApontamentoBO>().Where(a => a.IdItemDeImobilizado == idItemDeImobilizado).ToList();
        }
    }
}
