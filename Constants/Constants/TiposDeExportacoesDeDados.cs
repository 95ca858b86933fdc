/*
 * Two export type strings, with no list property grouping them.
 */
namespace Constants.Constants
{
    public class TiposDeExportacoesDeDados
    {
        public const string Pagamentos = "Pagamentos";
        public const string Recebimentos = "Recebimentos";
    }
}
