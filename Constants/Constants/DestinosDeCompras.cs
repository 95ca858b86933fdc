using System.Collections.Generic;

namespace Constants.Constants
{
    /// <summary>
    /// Destination of a purchased item or service; the values hold spaces and accents, so compare the exact text.
    /// </summary>
    public class DestinosDeCompras
    {
        public const string Estoque = "Estoque";
        public const string Consumo = "Consumo";
        public const string Imobilizado = "Imobilizado";
        public const string ManutencaoPreventivaDeAtivoFixo = "Manutenção preventiva de ativo fixo";
        public const string ManutencaoCorretivaDeAtivoFixo = "Manutenção corretiva de ativo fixo";

        public static List<string> Destinos
        {
            get { return new List<string> { Estoque, Consumo, Imobilizado, ManutencaoPreventivaDeAtivoFixo, ManutencaoCorretivaDeAtivoFixo }; }
        }
    }
}
