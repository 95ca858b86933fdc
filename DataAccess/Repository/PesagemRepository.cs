using System.Linq;
using DataAccess.Context;
using Domain.Compras;
using Domain.Estoques;

namespace DataAccess.Repository
{
    public class PesagemRepository : BasicRepository<PesagemBO>
    {
        public PesagemRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        /// <summary>A pesagem com o peso já ligado a notas fiscais de entrada (quantidade dos seus itens).</summary>
        public PesagemBO ConsultaPesagem(int id)
        {
            var pesagem = ConsultaPorId(id);
            if (pesagem != null)
                pesagem.PesoVinculadoEntrada = WorkingUnit.GetDb().Banco.Tabela<NotaFiscalDeCompraBO>().Where(n => n.IdPesagem == id).SelectMany(n => n.Itens).Sum(i => i.Quantidade);
            return pesagem;
        }
    }
}
