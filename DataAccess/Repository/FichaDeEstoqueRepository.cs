/*
 * Builds stock sheets on demand from stored stock movements; the sheets themselves are never
 * stored. Every overload turns its arguments into location, item and lot keys and ends in
 * ConsultaFicha(chave, data). That method asks MovimentosDeEstoque for the key's movements in date
 * order. It sums those before the reference date into an opening quantity and value, and keeps the
 * rest as the sheet's items. Saving a sheet only hands its movements with Id 0 to
 * MovimentosDeEstoque.SalvaMovimentos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Estoques;

namespace DataAccess.Repository
{
    /// <summary>
    /// Fichas de estoque montadas dos movimentos gravados; salvar uma ficha grava os seus movimentos novos.
    /// </summary>
    public class FichaDeEstoqueRepository
    {
        /// <summary>
        /// Shared repository, used to read the movements and attached to every sheet built here.
        /// </summary>
        private readonly Repositorio repositorio;

        public FichaDeEstoqueRepository(Repositorio repositorio)
        {
            this.repositorio = repositorio;
        }

        public List<FichaDeEstoqueBO> ListaFichas(List<int> idsLocais, int idItem, int? idLote, DateTime dataReferencia)
        {
            return ListaFichas(idsLocais.Select(l => new FichaDeEstoqueBO.Chave { IdLocalDeArmazenagem = l, IdItemDeEstoque = idItem, IdLote = idLote }).ToList(), dataReferencia);
        }

        public List<FichaDeEstoqueBO> ListaFichas(List<FichaDeEstoqueBO.Chave> chaves, DateTime dataReferencia)
        {
            // Builds one sheet per distinct key, each a separate pass over the movements.
            return chaves.Distinct().Select(c => ConsultaFicha(c, dataReferencia)).ToList();
        }

        /// <summary>As fichas dos itens no local: uma por lote movimentado, ou uma sem lote.</summary>
        public List<FichaDeEstoqueBO> ListaFichas(int idLocal, List<int> idsItens, DateTime dataReferencia)
        {
            // Reads the movement table straight from WorkingUnit instead of going through
            // repositorio.
            var movimentos = WorkingUnit.GetDb().Banco.Tabela<MovimentoDeEstoqueBO>();
            return idsItens.SelectMany(idItem =>
            {
                // One sheet per lot seen in the item's movements at this location, with null
                // standing for movements without a lot; movements in lots 4 and null give two
                // sheets.
                var lotes = movimentos.Where(m => m.IdLocalDeArmazenagem == idLocal && m.IdItemDeEstoque == idItem).Select(m => m.IdLote).Distinct().ToList();
                // An item with no movements here still gets a single sheet with no lot.
                if (lotes.Count == 0)
                    lotes.Add(null);
                return lotes.Select(l => ConsultaFicha(new FichaDeEstoqueBO.Chave { IdLocalDeArmazenagem = idLocal, IdItemDeEstoque = idItem, IdLote = l }, dataReferencia));
            }).ToList();
        }

        public FichaDeEstoqueBO ConsultaFicha(int idLocal, int idItem, int? idLote, DateTime dataReferencia)
        {
            return ConsultaFicha(new FichaDeEstoqueBO.Chave { IdLocalDeArmazenagem = idLocal, IdItemDeEstoque = idItem, IdLote = idLote }, dataReferencia);
        }

        /// <summary>A ficha com o saldo anterior à data e os movimentos da data em diante.</summary>
        public FichaDeEstoqueBO ConsultaFicha(FichaDeEstoqueBO.Chave chave, DateTime dataReferencia)
        {
            var movimentos = repositorio.MovimentosDeEstoque.ListaMovimentos(chave);
            // Only movements strictly before dataReferencia count, with the full DateTime
            // compared, so a movement at exactly that instant goes into Itens.
            var anteriores = movimentos.Where(m => m.Data < dataReferencia).ToList();
            return new FichaDeEstoqueBO
            {
                Repositorio = repositorio,
                IdLocalDeArmazenagem = chave.IdLocalDeArmazenagem,
                IdItemDeEstoque = chave.IdItemDeEstoque,
                IdLote = chave.IdLote,
                Lote = chave.IdLote == null ? null : WorkingUnit.GetDb().Banco.Tabela<LoteDeEstoqueBO>().FirstOrDefault(l => l.Id == chave.IdLote),
                DataReferencia = dataReferencia,
                SaldoInicial = anteriores.Sum(m => m.IsEntrada ? m.Quantidade : -m.Quantidade),
                ValorInicial = anteriores.Sum(m => m.IsEntrada ? m.Valor : -m.Valor),
                Itens = movimentos.Where(m => m.Data >= dataReferencia).ToList()
            };
        }

        public void SalvaFicha(FichaDeEstoqueBO ficha)
        {
            // Only movements still at Id 0 are passed on, so edits to movements already saved are
            // not written here.
            repositorio.MovimentosDeEstoque.SalvaMovimentos(ficha.Itens.Where(i => i.Id == 0).ToList());
        }

        public void SalvaFichas(List<FichaDeEstoqueBO> fichas)
        {
            // Sheets are saved in list order; an exception stops the rest.
            fichas.ForEach(SalvaFicha);
        }
    }
}
