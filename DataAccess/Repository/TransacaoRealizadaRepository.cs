/*
 * Records performed transactions and finds those of one module whose comma-separated Ids text
 * mentions a given record.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Administracao;

namespace DataAccess.Repository
{
    public class TransacaoRealizadaRepository : BasicRepository<TransacaoRealizadaBO>
    {
        public TransacaoRealizadaRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public void Salva(TransacaoRealizadaBO transacao)
        {
            Inclui(transacao);
        }

        /// <summary>As transações do módulo que citam o registro entre os seus Ids.</summary>
        public List<TransacaoRealizadaBO> ListaTransacoes(string modulo, int idRegistro)
        {
            var id = idRegistro.ToString();
            // Matches whole entries only: for idRegistro 7, Ids "17,7" matches but "17,70" does
            // not; null Ids count as empty, and a space after a comma prevents a match.
            return Linhas.Where(t => t.Modulo == modulo && (t.Ids ?? "").Split(',').Contains(id)).ToList();
        }
    }
}
