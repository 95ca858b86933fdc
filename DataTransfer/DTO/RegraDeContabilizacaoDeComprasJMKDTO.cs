/*
 * Declares an empty class, so an instance carries no data.
 */
namespace DataTransfer.DTO
{
    public class RegraDeContabilizacaoDeComprasJMKDTO
    {
    }
}
