/*
 * The four states a process can be in, stored as Portuguese display strings.
 */
namespace Constants.Constants
{
    public class SituacoesDeProcessos
    {
        public const string Pendente = "Pendente";
        public const string Aprovado = "Aprovado";
        public const string Reprovado = "Reprovado";
        public const string Cancelado = "Cancelado";
    }
}
