/*
 * Declares an empty class that holds an empty nested class, Origem.
 */
namespace DataTransfer.DTO
{
    public class ParametrosDeIntegracaoFrotasDTO
    {
        public class Origem
        {
        }
    }
}
