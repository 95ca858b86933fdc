using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Administracao;

namespace DataAccess.Reader
{
    public class PermissaoPorFuncionalidadeReader
    {
        /// <summary>Os ids das funcionalidades do aplicativo móvel que o perfil pode usar.</summary>
        public List<int> ListaPermissoesMobile(int idPerfil)
        {
            return WorkingUnit.GetDb().Banco.Tabela<PermissaoPorFuncionalidadeBO>().Where(p => p.IdPerfil == idPerfil && p.IsMobile)
                .Select(p => p.IdFuncionalidade).Distinct().OrderBy(i => i).ToList();
        }
    }
}
