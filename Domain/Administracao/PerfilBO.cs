/*
 * Holds a profile entity on top of BasicBO, with only its name.
 */
namespace Domain.Administracao
{
    public class PerfilBO : BasicBO
    {
        public string Nome { get; set; }
    }
}
