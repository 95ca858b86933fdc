using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Vendas;
using Infra.TypeExtension;

namespace DataAccess.Repository
{
    public class CTeRepository : BasicRepository<CTeBO>
    {
        public CTeRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public CTeBO ConsultaCTe(int id)
        {
            return ConsultaPorId(id);
        }

        public List<CTeBO> ListaCTes(IEnumerable<int> ids)
        {
            return Linhas.Where(c => ids.Contains(c.Id)).ToList();
        }

        /// <summary>O maior número de CT-e da inscrição estadual, ou 0.</summary>
        public int ConsultaNumeroDoUltimoCTe(int idInscricaoEstadual)
        {
            return Linhas.Where(c => c.IdInscricaoEstadual == idInscricaoEstadual && !string.IsNullOrWhiteSpace(c.Identificacao?.NumeroDoCTe)).Select(c => c.Identificacao.NumeroDoCTe.ToInt()).DefaultIfEmpty(0).Max();
        }

        public void SalvaCTe(CTeBO cte)
        {
            Inclui(cte);
        }

        /// <summary>Exclui o CT-e com o seu lançamento contábil e as contas a receber das duplicatas.</summary>
        public void ExcluiCTe(int id)
        {
            var cte = ConsultaPorId(id);
            if (cte == null)
                return;
            Repositorio.ContasAReceber.Exclui((cte.Cobranca?.Duplicatas ?? new List<CTeBO.DuplicataBO>()).Select(d => d.IdContaAReceber).ToList());
            Repositorio.LancamentosContabeis.Exclui(CTeBO.Origem, id);
            Remove(id);
        }

        /// <summary>Tira os CT-es do manifesto, para que possam ir em outro.</summary>
        public void DesvinculaCTesDeMDFe(int idMDFe)
        {
            Repositorio.MDFes.ConsultaMDFe(idMDFe)?.IdsCTes.Clear();
        }
    }
}
