/*
 * Integration view of a fixed-asset item: id, name, company and active flag.
 */
namespace DataTransfer.DTO
{
    public class ItemDeImobilizadoIntegracaoDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public int IdEmpresa { get; set; }
        public bool Ativo { get; set; }
    }
}
