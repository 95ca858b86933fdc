using System.Linq;
using DataAccess.Context;
using Domain.Integracao;
using Stubs;

namespace DataAccess.Repository
{
    /// <summary>
    /// Os tokens ficam no banco central (BancoDeDadosCentral), lido aqui por conta própria: a
    /// validação do token roda antes de qualquer unidade de trabalho.
    /// </summary>
    public class TokenDeAutenticacaoRepository
    {
        public TokenDeAutenticacaoBO Consulta(string token)
        {
            if (string.IsNullOrEmpty(token))
                return null;
            var banco = BancoDeDadosEmMemoria.Abre(AppDataContext.Parameters.PastaDosBancosDeDados, AppDataContext.Parameters.BancoDeDadosCentral);
            lock (banco)
                return banco.Tabela<TokenDeAutenticacaoBO>().FirstOrDefault(t => t.Token == token);
        }
    }
}
