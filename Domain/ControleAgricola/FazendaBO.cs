/*
 * Farm record holding just a name.
 */
namespace Domain.ControleAgricola
{
    public class FazendaBO : BasicBO
    {
        public string Nome { get; set; }
    }
}
