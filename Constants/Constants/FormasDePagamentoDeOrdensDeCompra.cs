/*
 * The fixed payment methods for purchase orders, as display strings.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class FormasDePagamentoDeOrdensDeCompra
    {
        public const string Boleto = "Boleto";
        public const string Deposito = "Depósito";
        public const string Pix = "PIX";
        public const string Cheque = "Cheque";
        public const string Dinheiro = "Dinheiro";
        public const string CartaoDeCredito = "Cartão de crédito";

        public static List<string> Itens
        {
            // Builds a new list on every read, in this order, so a caller changing it affects no
            // one else.
            get { return new List<string> { Boleto, Deposito, Pix, Cheque, Dinheiro, CartaoDeCredito }; }
        }
    }
}
