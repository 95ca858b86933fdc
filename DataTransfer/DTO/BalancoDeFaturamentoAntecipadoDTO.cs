/*
 * Declares the class with an empty nested Filtro type and no properties.
 */
namespace DataTransfer.DTO
{
    public class BalancoDeFaturamentoAntecipadoDTO
    {
        public class Filtro
        {
        }
    }
}
