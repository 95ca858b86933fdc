/*
 * Names the five purchase order types as display strings, three of them service types, and lists
 * them.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class TiposDeOrdensDeCompras
    {
        public const string Compra = "Compra";
        public const string ServicosEmGeral = "Serviços em geral";
        public const string ServicosRecorrentes = "Serviços recorrentes";
        public const string ServicosAgricolas = "Serviços agrícolas";
        public const string Fretes = "Fretes";

        public static List<string> Tipos
        {
            get
            {
                // Compra comes first, then the three service types, then Fretes. A new list is
                // built on each read, so changes made by one caller do not reach another.
                return new List<string>
                {
                    TiposDeOrdensDeCompras.Compra,
                    TiposDeOrdensDeCompras.ServicosEmGeral,
                    TiposDeOrdensDeCompras.ServicosRecorrentes,
                    TiposDeOrdensDeCompras.ServicosAgricolas,
                    TiposDeOrdensDeCompras.Fretes
                };
            }
        }
    }
}
