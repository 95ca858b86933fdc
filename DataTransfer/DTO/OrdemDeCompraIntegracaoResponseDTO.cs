/*
 * Result of a purchase order submission: success flag, error messages and order id.
 */
namespace DataTransfer.DTO
{
    public class OrdemDeCompraIntegracaoResponseDTO
    {
        public bool IsSucesso { get; set; }
        public System.Collections.Generic.List<string> Erros { get; set; }
        public int IdOrdem { get; set; }
    }
}
