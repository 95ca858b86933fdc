/*
 * Program settings as plain properties, filled by ContextParametersService.
 */
using System.Collections.Generic;

namespace DataAccess.Context
{
    /// <summary>
    /// Configuração do programa, lida das appSettings.
    /// </summary>
    public class ContextParameters
    {
        public string EnderecoBase { get; set; }
        public string PastaDosBancosDeDados { get; set; }
        /// <summary>
        /// Starts empty rather than null when nothing assigns it.
        /// </summary>
        public List<string> DatabaseNames { get; set; } = new List<string>();
        public string BancoDeDadosCentral { get; set; }
        public string CaminhoArquivosNFe { get; set; }
        public int MinutosEntreSincronizacoes { get; set; }
    }
}
