namespace DataTransfer.DTO
{
    /// <summary>Evento pedido num processo de cadastro de item de estoque.</summary>
    public class EventoDeItemDeEstoqueDTO
    {
        public int IdProcesso { get; set; }

        /// <summary>Um dos EventosDeItemDeEstoque.</summary>
        public string TipoDeEvento { get; set; }

        /// <summary>Nova versão dos dados do item; nula para manter a última proposta.</summary>
        public ItemDeEstoqueDTO ItemDeEstoque { get; set; }

        public string Comentarios { get; set; }
    }
}
