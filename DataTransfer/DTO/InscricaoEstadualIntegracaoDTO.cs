/*
 * Integration view of a state registration: its company id, number, and city and state text.
 */
namespace DataTransfer.DTO
{
    public class InscricaoEstadualIntegracaoDTO
    {
        public int Id { get; set; }
        public int IdEmpresa { get; set; }
        public string Numero { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
    }
}
