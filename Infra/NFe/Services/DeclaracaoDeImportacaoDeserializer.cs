/*
 * Turns "campo=valor" lines into declarations by reflection: each field name picks which object it
 * fills, the current declaration's import tax, its last addition or the declaration itself. Lines
 * without "=" are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using Infra.NFe.Conector;

namespace Infra.NFe.Services
{
    /// <summary>
    /// Lê as declarações de importação de linhas "campo=valor": nDI abre uma declaração, nAdicao uma adição
    /// dela; vBC, vDespAdu, vII e vIOF são do imposto de importação.
    /// </summary>
    public class DeclaracaoDeImportacaoDeserializer
    {
        public List<DeclaracaoDeImportacao> DesserializaDeclaracoes(string[] linhas)
        {
            var declaracoes = new List<DeclaracaoDeImportacao>();
            foreach (var linha in linhas.Where(l => l.Contains("=")))
            {
                // Splits at the first '=', so "a=b=c" gives campo "a" and valor "b=c".
                var campo = linha.Substring(0, linha.IndexOf('=')).Trim();
                var valor = linha.Substring(linha.IndexOf('=') + 1).Trim();
                // A declaration also opens on the first line when it is not nDI, so early fields
                // still have a home.
                if (campo == "nDI" || declaracoes.Count == 0)
                    declaracoes.Add(new DeclaracaoDeImportacao());
                var declaracao = declaracoes.Last();
                if (campo == "nAdicao")
                    declaracao.Adicoes.Add(new DeclaracaoDeImportacao.Adicao());
                // Tax properties win over addition ones; an addition field before any nAdicao
                // falls to the declaration.
                object destino = typeof(DeclaracaoDeImportacao.ImpostoDeImportacao).GetProperty(campo) != null ? (object)declaracao.Imposto
                               : typeof(DeclaracaoDeImportacao.Adicao).GetProperty(campo) != null && declaracao.Adicoes.Any() ? declaracao.Adicoes.Last()
                               : declaracao;
                // Unknown fields are ignored; values are set as strings, so a non-string target
                // property makes SetValue throw.
                destino.GetType().GetProperty(campo)?.SetValue(destino, valor);
            }
            return declaracoes;
        }
    }
}
