/*
 * Four status strings, identical in value to SituacoesDeEntregas, with no list property to
 * enumerate them.
 */
namespace Constants.Constants
{
    public class SituacoesDeCompras
    {
        public const string NaoIniciada = "Não iniciada";
        public const string EmAndamento = "Em andamento";
        public const string Concluida = "Concluída";
        public const string Encerrada = "Encerrada";
    }
}
