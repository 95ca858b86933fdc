/*
 * Lists all fixed-asset items as proxies with company and active flag.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.Proxy;
using Domain.Imobilizado;

namespace DataAccess.Reader
{
    public class ItensDeImobilizadoProxyReader
    {
        /// <summary>Todos os itens do imobilizado, por nome.</summary>
        public List<ItemDeImobilizadoProxy> ListaItens()
        {
            return WorkingUnit.GetDb().Banco.Tabela<ItemDeImobilizadoBO>()
                .OrderBy(i => i.Nome).ThenBy(i => i.Id)
                .Select(i => new ItemDeImobilizadoProxy { Id = i.Id, Nome = i.Nome, IdEmpresa = i.IdEmpresa, Ativo = i.Ativo })
                .ToList();
        }
    }
}
