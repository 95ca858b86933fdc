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
    }
}
