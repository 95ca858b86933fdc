/*
 * Saves manufacturing runs with their ingredients, numbering new ingredients here, and deletes a
 * run only after checking that it exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Estoques;

namespace DataAccess.Repository
{
    /// <summary>Fabricações gravadas inteiras, com os seus ingredientes.</summary>
    public class FabricacaoRepository : BasicRepository<FabricacaoBO>
    {
        public FabricacaoRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        /// <summary>A fabricação, ou null.</summary>
        public FabricacaoBO ConsultaFabricacao(int id)
        {
            return ConsultaPorId(id);
        }

        /// <summary>Inclui a fabricação e dá Id aos ingredientes novos.</summary>
        public void SalvaFabricacao(FabricacaoBO fabricacao)
        {
            Inclui(fabricacao);
            // Taken after Inclui, over the ingredients of every fabrication in Tabela; the value
            // is 0 when there are none, so the first new ingredient gets 1.
            var ultimoId = Tabela.SelectMany(f => f.Ingredientes).Select(i => i.Id).DefaultIfEmpty().Max();
            // Ingredients that have an Id keep it. With stored ingredients 5 and 12, three new
            // ones get 13, 14 and 15.
            foreach (var ingrediente in fabricacao.Ingredientes.Where(i => i.Id == 0))
                ingrediente.Id = ++ultimoId;
        }

        public void SalvaFabricacoes(List<FabricacaoBO> fabricacoes)
        {
            // Each fabrication goes through SalvaFabricacao, so the maximum is recomputed for each
            // fabrication.
            fabricacoes.ForEach(SalvaFabricacao);
        }

        /// <summary>Recusa a fabricação inexistente.</summary>
        public void ExcluiFabricacao(int id)
        {
            // A missing Id stops here with this error, so Remove is never reached for it.
            if (ConsultaPorId(id) == null)
                throw new InvalidOperationException("Fabricação não encontrada!");
            Remove(id);
        }
    }
}
