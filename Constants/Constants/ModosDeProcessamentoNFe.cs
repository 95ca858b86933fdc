/*
 * Lists the NF-e processing modes as display strings, with NaoSeAplica as a third option beside
 * the two modes. The getter returns a new list on each call.
 */
using System.Collections.Generic;

namespace Constants.Constants
{
    public class ModosDeProcessamentoNFe
    {
        public const string Assincrono = "Assíncrono";
        public const string Sincrono = "Síncrono";
        public const string NaoSeAplica = "Não se aplica";

        public static List<string> Modos
        {
            get
            {
                return new List<string> { Assincrono, Sincrono, NaoSeAplica };
            }
        }
    }
}
