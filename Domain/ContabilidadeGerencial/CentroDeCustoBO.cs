/*
 * Cost center record with a name and an active flag that defaults to true.
 */
namespace Domain.ContabilidadeGerencial
{
    public class CentroDeCustoBO : BasicBO
    {
        public string Nome { get; set; }
        public bool Ativo { get; set; } = true;
    }
}
