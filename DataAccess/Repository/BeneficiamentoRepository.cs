using System;
using System.Linq;
using DataAccess.Context;
using Domain.Estoques;

namespace DataAccess.Repository
{
    /// <summary>Beneficiamentos gravados inteiros, com os seus insumos e produtos.</summary>
    public class BeneficiamentoRepository : BasicRepository<BeneficiamentoBO>
    {
        public BeneficiamentoRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        /// <summary>O beneficiamento, ou null.</summary>
        public BeneficiamentoBO ConsultaBeneficiamento(int id)
        {
            return ConsultaPorId(id);
        }

        /// <summary>Inclui o beneficiamento e dá Id aos insumos e produtos novos.</summary>
        public void SalvaBeneficiamento(BeneficiamentoBO beneficiamento)
        {
            Inclui(beneficiamento);
            var ultimoId = Tabela.SelectMany(b => b.Insumos.Concat(b.Produtos)).Select(i => i.Id).DefaultIfEmpty().Max();
            foreach (var item in beneficiamento.Insumos.Concat(beneficiamento.Produtos).Where(i => i.Id == 0))
                item.Id = ++ultimoId;
        }

        /// <summary>Recusa o beneficiamento inexistente.</summary>
        public void ExcluiBeneficiamento(int id)
        {
            if (ConsultaPorId(id) == null)
                throw new InvalidOperationException("Beneficiamento não encontrado!");
            Remove(id);
        }
    }
}
