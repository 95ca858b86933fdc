/*
 * String codes 1 to 3 for the destination of an NF-e operation.
 */
namespace Constants.Constants
{
    public class NFeDestinoDeOperacao
    {
        public const string Interna = "1";
        public const string Interestadual = "2";
        public const string Exterior = "3";
    }
}
