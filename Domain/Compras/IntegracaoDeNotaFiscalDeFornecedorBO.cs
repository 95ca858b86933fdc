using System;

namespace Domain.Compras
{
    /// <summary>
    /// Destino financeiro de uma nota fiscal de fornecedor: o contas a pagar, ou a dispensa dele
    /// (IsContasAPagar falso) quando a nota não gera título.
    /// </summary>
    public class IntegracaoDeNotaFiscalDeFornecedorBO : BasicBO
    {
        public int IdNotaFiscalDeCompra { get; set; }
        public bool IsContasAPagar { get; set; }
        public DateTime Data { get; set; }
    }
}
