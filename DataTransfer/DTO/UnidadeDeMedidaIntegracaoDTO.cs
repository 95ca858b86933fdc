/*
 * Has the same id, name and abbreviation fields as UnidadeDeMedidaDTO, but as an unrelated type.
 */
namespace DataTransfer.DTO
{
    public class UnidadeDeMedidaIntegracaoDTO
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Abreviatura { get; set; }
    }
}
