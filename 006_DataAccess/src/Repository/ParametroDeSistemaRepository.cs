using System.Globalization;
using System.Linq;
using DataAccess.Context;
using Domain.Administracao;

namespace DataAccess.Repository
{
    public class ParametroDeSistemaRepository : BasicRepository<ParametroDeSistemaBO>
    {
        public ParametroDeSistemaRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        private string Valor(string nome)
        {
            return Tabela.FirstOrDefault(p => p.Nome == nome)?.Valor?.Trim();
        }

        /// <summary>Verdadeiro para "true", "1", "S" ou "SIM"; falso quando o parâmetro não existe.</summary>
        public bool ValorDeParametroAsBool(string nome)
        {
            var valor = (Valor(nome) ?? "").ToUpperInvariant();
            return valor == "TRUE" || valor == "1" || valor == "S" || valor == "SIM";
        }

        /// <summary>Zero quando o parâmetro não existe.</summary>
        public int ValorDeParametroAsInt(string nome)
        {
            return int.TryParse(Valor(nome), NumberStyles.Integer, CultureInfo.InvariantCulture, out var valor) ? valor : 0;
        }

        public decimal ValorDeParametroAsDecimal(string nome)
        {
            return decimal.TryParse(Valor(nome), NumberStyles.Number, CultureInfo.InvariantCulture, out var valor) ? valor : 0;
        }
    }
}
