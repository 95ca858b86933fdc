/*
 * Service orders are kept through the base repository; after Inclui, each new input line is
 * numbered after the largest input Id over all orders. Operation records (apontamentos) live in a
 * separate table taken from WorkingUnit and are handled here by hand. SalvaApontamento assigns Ids
 * and replaces records by Id, and both it and ConsultaApontamento attach this repository's
 * Repositorio. Machines and records can also be listed by fixed asset item.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Estoques;

namespace DataAccess.Repository
{
    /// <summary>
    /// Ordens de serviço gravadas com as suas lavouras e insumos (cada linha de insumo recebe um Id
    /// único entre todas as ordens), e os apontamentos de operação, numa tabela à parte.
    /// </summary>
    public class OrdemDeServicoRepository : BasicRepository<OrdemDeServicoBO>
    {
        public OrdemDeServicoRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        /// <summary>
        /// Fetches the table from WorkingUnit on every access instead of keeping it.
        /// </summary>
        private List<OrdemDeServicoBO.ApontamentoBO> Apontamentos
        {
            get { return WorkingUnit.GetDb().Banco.Tabela<OrdemDeServicoBO.ApontamentoBO>(); }
        }

        /// <summary>A ordem de serviço; nula quando não existe.</summary>
        public OrdemDeServicoBO ConsultaOrdem(int id)
        {
            return ConsultaPorId(id);
        }

        public void SalvaOrdem(OrdemDeServicoBO ordem)
        {
            Inclui(ordem);
            // The largest Id is taken after Inclui. DefaultIfEmpty(0) makes the first input line
            // ever get 1.
            var proximo = Tabela.SelectMany(o => o.Insumos).Select(i => i.Id).DefaultIfEmpty(0).Max();
            foreach (var insumo in ordem.Insumos.Where(i => i.Id == 0))
                insumo.Id = ++proximo;
        }

        public OrdemDeServicoBO.ApontamentoBO ConsultaApontamento(int id)
        {
            // Null when no record has the Id; a record that is found gets Repositorio set before
            // it is returned.
            var apontamento = Apontamentos.FirstOrDefault(a => a.Id == id);
            if (apontamento != null)
                apontamento.Repositorio = Repositorio;
            return apontamento;
        }

        public List<OrdemDeServicoBO.ApontamentoBO> ListaApontamentos(IEnumerable<int> ids)
        {
            // The Ids are copied into a list once, so a lazy sequence is not re-run for every
            // record.
            var lista = ids.ToList();
            return Apontamentos.Where(a => lista.Contains(a.Id)).ToList();
        }

        public void SalvaApontamento(OrdemDeServicoBO.ApontamentoBO apontamento)
        {
            var tabela = Apontamentos;
            // A record the table already contains is left as is, without reassigning its Id or
            // Repositorio.
            if (tabela.Contains(apontamento))
                return;
            if (apontamento.Id == 0)
                apontamento.Id = tabela.Count == 0 ? 1 : tabela.Max(a => a.Id) + 1;
            else
                tabela.RemoveAll(a => a.Id == apontamento.Id);
            apontamento.Repositorio = Repositorio;
            tabela.Add(apontamento);
        }

        public void ExcluiApontamentos(IEnumerable<int> ids)
        {
            var lista = ids.ToList();
            // Removes every listed record; unknown Ids are ignored.
            Apontamentos.RemoveAll(a => lista.Contains(a.Id));
        }

        public void ExcluiApontamento(int id)
        {
            Apontamentos.RemoveAll(a => a.Id == id);
        }

        public List<OrdemDeServicoBO.MaquinaBO> ListaMaquinasRelacionadasAItemDeImobilizado(int idItemDeImobilizado)
        {
            // Searches the machines of every stored order.
            return Tabela.SelectMany(o => o.Maquinas).Where(m => m.IdItemDeImobilizado == idItemDeImobilizado).ToList();
        }

        public List<OrdemDeServicoBO.ApontamentoBO> ListaApontamentosRelacionadosAItemDeImobilizado(int idItemDeImobilizado)
        {
            // Matches on IdItemDeImobilizado; the list is empty when the item has no records.
            return Apontamentos.Where(a => a.IdItemDeImobilizado == idItemDeImobilizado).ToList();
        }
    }
}
