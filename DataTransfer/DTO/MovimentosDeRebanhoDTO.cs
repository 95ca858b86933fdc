/*
 * Empty outer class with an empty nested Movimento class, no data.
 */
namespace DataTransfer.DTO
{
    public class MovimentosDeRebanhoDTO
    {
        public class Movimento
        {
        }
    }
}
