/*
 * Crop record holding only a name and an active flag, which defaults to true.
 */
namespace Domain.ContabilidadeGerencial
{
    /// <summary>Cultura agrícola (soja, milho...).</summary>
    public class CulturaBO : BasicBO
    {
        public string Nome { get; set; }
        public bool Ativa { get; set; } = true;
    }
}
