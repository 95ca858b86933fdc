/*
 * Three import type strings; ClientesFornecedores contains a slash and the other two contain
 * spaces.
 */
namespace Constants.Constants
{
    public class TiposDeImportacoesDeDados
    {
        public const string ClientesFornecedores = "Clientes/Fornecedores";
        public const string ContasAPagar = "Contas a Pagar";
        public const string ContasAReceber = "Contas a Receber";
    }
}
