using System.Linq;

namespace Infra.Service
{
    public static class ValidadorDeCep
    {
        /// <summary>Verdadeiro para 8 dígitos, com ou sem "-" e ".".</summary>
        public static bool Valida(string cep)
        {
            var digitos = (cep ?? "").Replace("-", "").Replace(".", "");
            return digitos.Length == 8 && digitos.All(char.IsDigit);
        }
    }
}
