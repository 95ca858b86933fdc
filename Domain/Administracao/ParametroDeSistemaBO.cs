/*
 * Holds a system parameter as a name and a string value, on top of BasicBO.
 */
namespace Domain.Administracao
{
    public class ParametroDeSistemaBO : BasicBO
    {
        public string Nome { get; set; }

        public string Valor { get; set; }
    }
}
