/*
 * Declares the class and a nested ItemDTO, both without members.
 */
namespace DataTransfer.DTO
{
    public class ContratoDeServicosDTO
    {
        public class ItemDTO
        {
        }
    }
}
