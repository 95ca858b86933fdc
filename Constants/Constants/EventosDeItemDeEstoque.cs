/*
 * Holds the display texts of the events recorded on a stock item. No list of them is exposed.
 */
namespace Constants.Constants
{
    public class EventosDeItemDeEstoque
    {
        public const string Aprovacao = "Aprovação";
        public const string Reprovacao = "Reprovação";
        public const string Cancelamento = "Cancelamento";
        public const string Comentario = "Comentário";
        public const string Alteracao = "Alteração";
    }
}
