/*
 * Stores supplier invoice integration records. They are listed per purchase invoice, included
 * through Inclui and removed by Id.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Compras;

namespace DataAccess.Repository
{
    public class IntegracaoDeNotaFiscalDeFornecedorRepository : BasicRepository<IntegracaoDeNotaFiscalDeFornecedorBO>
    {
        public IntegracaoDeNotaFiscalDeFornecedorRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public List<IntegracaoDeNotaFiscalDeFornecedorBO> ListaIntegracoesDaNota(int idNota)
        {
            // Matches on IdNotaFiscalDeCompra; the list is empty when the invoice has no
            // integration records.
            return Linhas.Where(i => i.IdNotaFiscalDeCompra == idNota).ToList();
        }

        public void SalvaIntegracao(IntegracaoDeNotaFiscalDeFornecedorBO integracao)
        {
            Inclui(integracao);
        }

        public void ExcluiIntegracao(int id)
        {
            Remove(id);
        }
    }
}
