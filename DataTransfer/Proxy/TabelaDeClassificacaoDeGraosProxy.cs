/*
 * Holds an id and name pair for a grain classification table, with no behaviour.
 */
namespace DataTransfer.Proxy
{
    public class TabelaDeClassificacaoDeGraosProxy
    {
        public int Id { get; set; }

        public string Nome { get; set; }
    }
}
