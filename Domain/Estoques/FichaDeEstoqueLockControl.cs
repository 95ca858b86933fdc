/*
 * Keeps in-process stock-sheet locks in one static dictionary that maps a database-qualified key
 * name to an expiry time, shared by every instance. Every overload reduces its arguments to a
 * Chave list and passes it to one of the two list methods. Those methods hold a monitor on the
 * dictionary while reading or changing it. Callers pair each lock with an unlock. An entry that is
 * never released stops blocking once its expiry passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;

namespace Domain.Estoques
{
    /// <summary>
    /// Bloqueio das fichas de estoque entre requisições, por banco de dados. Um bloqueio não
    /// liberado expira sozinho depois de alguns segundos.
    /// </summary>
    public class FichaDeEstoqueLockControl
    {
        /// <summary>
        /// Read each time a lock is taken, so changing it affects only locks taken afterwards.
        /// </summary>
        public static TimeSpan Validade = TimeSpan.FromSeconds(30);

        private static readonly Dictionary<string, DateTime> Bloqueios = new Dictionary<string, DateTime>();

        public bool BloqueiaFicha(int idLocal, int idItem, int? idLote = null)
        {
            return BloqueiaFichas(new List<int> { idLocal }, idItem, idLote);
        }

        public void DesbloqueiaFicha(int idLocal, int idItem, int? idLote = null)
        {
            DesbloqueiaFichas(new List<int> { idLocal }, idItem, idLote);
        }

        public bool BloqueiaFichas(List<int> idsLocais, int idItem, int? idLote)
        {
            return BloqueiaFichas(Chaves(idsLocais, idItem, idLote));
        }

        public void DesbloqueiaFichas(List<int> idsLocais, int idItem, int? idLote)
        {
            DesbloqueiaFichas(Chaves(idsLocais, idItem, idLote));
        }

        /// <summary>As fichas sem lote dos itens no local.</summary>
        public bool BloqueiaFichas(int idLocal, IEnumerable<int> idsItens)
        {
            // The keys built here leave IdLote at its default, addressing the sheets without a
            // lot.
            return BloqueiaFichas(idsItens.Select(i => new FichaDeEstoqueBO.Chave { IdLocalDeArmazenagem = idLocal, IdItemDeEstoque = i }).ToList());
        }

        public void DesbloqueiaFichas(int idLocal, IEnumerable<int> idsItens)
        {
            DesbloqueiaFichas(idsItens.Select(i => new FichaDeEstoqueBO.Chave { IdLocalDeArmazenagem = idLocal, IdItemDeEstoque = i }).ToList());
        }

        /// <summary>Bloqueia todas as fichas, ou nenhuma quando alguma já está bloqueada.</summary>
        public bool BloqueiaFichas(List<FichaDeEstoqueBO.Chave> chaves)
        {
            var nomes = chaves.Select(Nome).ToList();
            lock (Bloqueios)
            {
                var agora = DateTime.Now;
                // All or nothing: one live entry makes the whole call return false with nothing
                // stored. Expired entries count as free and are overwritten below. There is no
                // owner, so a caller re-locking a sheet it already holds also gets false. An empty
                // key list returns true.
                if (nomes.Any(n => Bloqueios.TryGetValue(n, out var expira) && expira > agora))
                    return false;
                foreach (var nome in nomes)
                    Bloqueios[nome] = agora + Validade;
                return true;
            }
        }

        public void DesbloqueiaFichas(List<FichaDeEstoqueBO.Chave> chaves)
        {
            // Removes whatever entry the key has, whoever set it. Keys that are not present are
            // ignored.
            lock (Bloqueios)
                foreach (var chave in chaves)
                    Bloqueios.Remove(Nome(chave));
        }

        private static List<FichaDeEstoqueBO.Chave> Chaves(List<int> idsLocais, int idItem, int? idLote)
        {
            return idsLocais.Select(l => new FichaDeEstoqueBO.Chave { IdLocalDeArmazenagem = l, IdItemDeEstoque = idItem, IdLote = idLote }).ToList();
        }

        private static string Nome(FichaDeEstoqueBO.Chave chave)
        {
            // The database-name prefix keeps equal keys from different databases apart, as long as
            // their names differ.
            return WorkingUnit.DatabaseName + "|" + chave;
        }
    }
}
