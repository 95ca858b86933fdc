/*
 * Carries an Id and a Nome, nothing else, for integration use.
 */
namespace DataTransfer.DTO
{
    public class CulturaIntegracaoDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
    }
}
