/*
 * Fixed-asset movement types, each an id with a display name; only depreciation is defined.
 */
namespace Constants.VO
{
    /// <summary>Tipos de movimento de um item do imobilizado.</summary>
    public class TipoDeMovimentoDeImobilizadoVO
    {
        public static readonly TipoDeMovimentoDeImobilizadoVO Depreciacao = new TipoDeMovimentoDeImobilizadoVO(1, "Depreciação");

        public int Id { get; }
        public string Nome { get; }

        private TipoDeMovimentoDeImobilizadoVO(int id, string nome)
        {
            Id = id;
            Nome = nome;
        }
    }
}
