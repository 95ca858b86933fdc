using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Estoques;

namespace DataAccess.Repository
{
    /// <summary>Requisições de materiais, gravadas com os seus itens, ordens e manutenções.</summary>
    public class RequisicaoDeMaterialRepository : BasicRepository<RequisicaoDeMaterialBO>
    {
        public RequisicaoDeMaterialRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        /// <summary>A requisição; nula quando não existe.</summary>
        public RequisicaoDeMaterialBO ConsultaRequisicao(int id)
        {
            var requisicao = ConsultaPorId(id);
            requisicao?.Ordens.ForEach(o => o.Repositorio = Repositorio);
            return requisicao;
        }

        /// <summary>Inclui a requisição nova; os itens, ordens e manutenções novos recebem Id.</summary>
        public void SalvaRequisicao(RequisicaoDeMaterialBO requisicao)
        {
            var requisicoes = Tabela;
            var ultimoItem = requisicoes.SelectMany(r => r.Itens).Select(i => i.Id).DefaultIfEmpty().Max();
            requisicao.Itens.Where(i => i.Id == 0).ToList().ForEach(i => i.Id = ++ultimoItem);
            var ultimaOrdem = requisicoes.SelectMany(r => r.Ordens).Select(o => o.Id).DefaultIfEmpty().Max();
            requisicao.Ordens.Where(o => o.Id == 0).ToList().ForEach(o => o.Id = ++ultimaOrdem);
            var ultimaManutencao = requisicoes.SelectMany(r => r.ManutencoesDeAtivoFixo).Select(m => m.Id).DefaultIfEmpty().Max();
            requisicao.ManutencoesDeAtivoFixo.Where(m => m.Id == 0).ToList().ForEach(m => m.Id = ++ultimaManutencao);
            Inclui(requisicao);
        }

        /// <summary>As requisições com manutenção do item do imobilizado.</summary>
        public IEnumerable<RequisicaoDeMaterialBO> ListaRequisicoesRelacionadasAoItemdeImobilizado(int idItemDeImobilizado)
        {
            return Linhas.Where(r => r.ManutencoesDeAtivoFixo.Any(m => m.IdItemDeImobilizado == idItemDeImobilizado)).ToList();
        }
    }
}
