/*
 * Four status strings, identical in value to SituacoesDeCompras; no list is offered, so callers
 * name each constant.
 */
namespace Constants.Constants
{
    public class SituacoesDeEntregas
    {
        public const string NaoIniciada = "Não iniciada";
        public const string EmAndamento = "Em andamento";
        public const string Concluida = "Concluída";
        public const string Encerrada = "Encerrada";
    }
}
