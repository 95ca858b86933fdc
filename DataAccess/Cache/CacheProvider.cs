using System.Collections.Generic;

namespace DataAccess.Cache
{
    /// <summary>
    /// Cache em memória por banco de dados; anular um membro ou remover o cache força nova leitura.
    /// </summary>
    public static class CacheProvider
    {
        private static readonly Dictionary<string, CacheDeBanco> Caches = new Dictionary<string, CacheDeBanco>();

        public static CacheDeBanco RecuperaCache(string nomeDoBanco)
        {
            nomeDoBanco = nomeDoBanco ?? "";
            lock (Caches)
            {
                if (!Caches.TryGetValue(nomeDoBanco, out var cache))
                    Caches[nomeDoBanco] = cache = new CacheDeBanco();
                return cache;
            }
        }

        public static void RemoveCache(string nomeDoBanco)
        {
            lock (Caches)
                Caches.Remove(nomeDoBanco);
        }
    }
}
