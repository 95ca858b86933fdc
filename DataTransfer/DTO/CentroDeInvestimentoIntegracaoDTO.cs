/*
 * Carries only an Id and a Nome for integration exchanges.
 */
namespace DataTransfer.DTO
{
    public class CentroDeInvestimentoIntegracaoDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
    }
}
