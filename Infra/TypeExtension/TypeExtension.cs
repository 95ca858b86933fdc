using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Infra.TypeExtension
{
    public static class TypeExtension
    {
        private static readonly CultureInfo Brasil = new CultureInfo("pt-BR");

        private static readonly string[] FormatosDeData = { "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss", "yyyyMMdd", "dd-MM-yyyy", "dd/MM/yyyy", "dd/MM/yyyy HH:mm:ss" };

        public static int ToInt(this string valor)
        {
            return int.Parse(valor, CultureInfo.InvariantCulture);
        }

        public static bool ToBool(this string valor)
        {
            return bool.Parse(valor);
        }

        public static decimal ToDecimal(this string valor, string separadorDecimal)
        {
            return decimal.Parse(valor, NumberStyles.Number, new NumberFormatInfo { NumberDecimalSeparator = separadorDecimal, NumberGroupSeparator = separadorDecimal == "." ? "," : "." });
        }

        /// <summary>A data do texto, ou null quando o texto não é uma data.</summary>
        public static DateTime? ToDateTime(this string valor)
        {
            if (DateTime.TryParseExact(valor, FormatosDeData, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                || DateTime.TryParse(valor, Brasil, DateTimeStyles.None, out data))
                return data;
            return null;
        }

        public static DateTime? ToDateTime(this string valor, string formato)
        {
            if (DateTime.TryParseExact(valor, formato, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data))
                return data;
            return null;
        }

        /// <summary>A mesma data e hora marcada como UTC; uma hora local é convertida.</summary>
        public static DateTime ToUtc(this DateTime valor)
        {
            return valor.Kind == DateTimeKind.Local ? valor.ToUniversalTime() : DateTime.SpecifyKind(valor, DateTimeKind.Utc);
        }

        /// <summary>O texto cortado em no máximo tamanho caracteres.</summary>
        public static string Truncate(this string valor, int tamanho)
        {
            return valor == null || valor.Length <= tamanho ? valor : valor.Substring(0, tamanho);
        }

        public static string ToSeparatedString<T>(this IEnumerable<T> valores, string separador)
        {
            return string.Join(separador, valores);
        }

        /// <summary>
        /// O mesmo texto: uma string .NET não tem codificação; a codificação é a de quem grava os
        /// bytes (ToMemoryStream grava UTF-8).
        /// </summary>
        public static string ChangeEncodingTo(this string valor, Encoding codificacao)
        {
            return valor;
        }

        /// <summary>Os bytes UTF-8 do texto, na posição 0.</summary>
        public static MemoryStream ToMemoryStream(this string valor)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(valor ?? ""));
        }

        /// <summary>Verdadeiro quando o texto tem só dígitos.</summary>
        public static bool IsNumeric(this string valor)
        {
            return !string.IsNullOrEmpty(valor) && valor.All(char.IsDigit);
        }

        /// <summary>Dias inteiros de uma data até a outra (datas sem hora).</summary>
        public static int DiferencaEmDias(this DateTime de, DateTime ate)
        {
            return (int)(ate.Date - de.Date).TotalDays;
        }

        /// <summary>O CNPJ ou CPF sem pontos, barras e traços.</summary>
        public static string DesformataCnpjCpf(this string valor)
        {
            return valor?.Replace(".", "").Replace("/", "").Replace("-", "").Trim();
        }

        public static string RemoveNonNumericChars(this string valor)
        {
            return valor == null ? null : new string(valor.Where(char.IsDigit).ToArray());
        }

        public static string Left(this string valor, int tamanho)
        {
            return valor == null || valor.Length <= tamanho ? valor : valor.Substring(0, tamanho);
        }

        public static string Right(this string valor, int tamanho)
        {
            return valor == null || valor.Length <= tamanho ? valor : valor.Substring(valor.Length - tamanho);
        }

        /// <summary>O texto sem os seus últimos caracteres.</summary>
        public static string RemoveRight(this string valor, int quantidade)
        {
            return valor == null || valor.Length <= quantidade ? "" : valor.Substring(0, valor.Length - quantidade);
        }
    }
}
