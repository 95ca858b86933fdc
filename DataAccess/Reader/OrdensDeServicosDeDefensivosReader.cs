using System.Collections.Generic;
using System.Linq;
using Constants.Constants;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Estoques;

namespace DataAccess.Reader
{
    public class OrdensDeServicosDeDefensivosReader
    {
        /// <summary>A classe de estoque dos insumos das fichas.</summary>
        protected virtual string Classe
        {
            get { return ClassesDeEstoque.DefensivosAgricolas; }
        }

        /// <summary>As fichas das ordens pedidas: cada ordem só com os insumos da classe, quando os tem.</summary>
        public List<OrdemDeServicoDTO> ListaOrdens(IEnumerable<int> idsDasOrdens)
        {
            var banco = WorkingUnit.GetDb().Banco;
            var ids = idsDasOrdens.ToList();
            var itensDaClasse = new HashSet<int>(banco.Tabela<ItemDeEstoqueBO>().Where(i => i.Classe == Classe).Select(i => i.Id));
            return banco.Tabela<OrdemDeServicoBO>().Where(o => ids.Contains(o.Id)).OrderBy(o => o.Id).Select(OrdemDeServicoReader.ParaDTO)
                .Select(o => { o.Insumos = o.Insumos.Where(i => itensDaClasse.Contains(i.IdItemDeEstoque)).ToList(); return o; })
                .Where(o => o.Insumos.Any()).ToList();
        }
    }
}
