/*
 * Records approval requests and lists the ones still pending for an operation on one document.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Administracao;

namespace DataAccess.Repository
{
    public class AprovacaoRepository : BasicRepository<AprovacaoBO>
    {
        public AprovacaoRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        /// <summary>Os pedidos pendentes da operação para o documento.</summary>
        public IEnumerable<AprovacaoBO> ListaAprovacoesPendentes(string operacao, int idDocumento)
        {
            // Operacao is an exact, case-sensitive match, and only Situacao equal to
            // AprovacaoBO.Pendente counts. The result is materialized.
            return Linhas.Where(a => a.Operacao == operacao && a.IdDocumento == idDocumento && a.Situacao == AprovacaoBO.Pendente).ToList();
        }

        public void IncluiAprovacao(AprovacaoBO aprovacao)
        {
            Inclui(aprovacao);
        }
    }
}
