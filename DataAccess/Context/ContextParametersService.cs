/*
 * Reads appSettings once into a ContextParameters, with defaults and parsing.
 */
using System.Configuration;
using System.Linq;

namespace DataAccess.Context
{
    public class ContextParametersService
    {
        public ContextParameters Read()
        {
            var settings = ConfigurationManager.AppSettings;
            // A missing or non-numeric value leaves minutes at 0.
            int.TryParse(settings["MinutosEntreSincronizacoes"], out var minutos);
            return new ContextParameters
            {
                EnderecoBase = settings["EnderecoBase"] ?? "http://localhost:8080/",
                PastaDosBancosDeDados = settings["PastaDosBancosDeDados"] ?? "dados",
                DatabaseNames = (settings["BancosDeDados"] ?? "").Split(',').Select(n => n.Trim()).Where(n => n != "").ToList(),
                BancoDeDadosCentral = settings["BancoDeDadosCentral"],
                CaminhoArquivosNFe = settings["CaminhoArquivosNFe"],
                MinutosEntreSincronizacoes = minutos
            };
        }
    }
}
