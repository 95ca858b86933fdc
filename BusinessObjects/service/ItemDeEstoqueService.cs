using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Estoques;

namespace BusinessObjects.service
{
    public class ItemDeEstoqueService
    {
        /// <summary>
        /// Grava o item com os dados do DTO e registra a transação, dentro da transação de quem chama
        /// (não a abre nem a confirma). Depois dela o item tem o seu Id.
        /// </summary>
        public void SalvaItemDeEstoque(ItemDeEstoqueDTO dto, ItemDeEstoqueBO item, string sessionId)
        {
            var repositorio = item.Repositorio as Repositorio ?? new Repositorio();
            item.Repositorio = repositorio;
            var acao = item.Id == 0 ? "INCLUSÃO" : "ALTERAÇÃO";

            item.Atualiza(dto);
            item.Valida();

            repositorio.ItensDeEstoque.Salva(item);
            repositorio.SubmitChanges();

            new TransacaoRealizadaService().Salva(sessionId, "ITENS DE ESTOQUE", acao, item.Id, item.Nome);
        }
    }
}
