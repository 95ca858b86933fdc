using System;
using System.Globalization;
using System.Linq;
using DataAccess.Context;
using Domain.Administracao;
using Infra.TypeExtension;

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

        /// <summary>Parâmetro IRPF_ATIVADO.</summary>
        public bool IsIrpfAtivado
        {
            get { return ValorDeParametroAsBool("IRPF_ATIVADO"); }
        }

        /// <summary>Data até a qual o IRPF está encerrado (parâmetro DATA_ENCERRAMENTO_IRPF); DateTime.MinValue quando não há.</summary>
        public DateTime DataDeEncerramentoIrpf
        {
            get { return Valor("DATA_ENCERRAMENTO_IRPF").ToDateTime() ?? DateTime.MinValue; }
        }

        public decimal ValorDeParametroAsDecimal(string nome)
        {
            return decimal.TryParse(Valor(nome), NumberStyles.Number, CultureInfo.InvariantCulture, out var valor) ? valor : 0;
        }
    }
}
