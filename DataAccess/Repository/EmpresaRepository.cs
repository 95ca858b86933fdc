using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.ContabilidadeGerencial;

namespace DataAccess.Repository
{
    public class EmpresaRepository : BasicRepository<EmpresaBO>
    {
        public EmpresaRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public EmpresaBO ConsultaEmpresa(int id)
        {
            return ConsultaPorId(id);
        }

        /// <summary>
        /// As empresas a que o usuário da sessão da unidade de trabalho tem acesso
        /// (PermissaoDeAcessoAEmpresaBO). Uma unidade aberta sem sessão (por token de integração)
        /// vale para o banco inteiro: todas as empresas.
        /// </summary>
        public List<int> ListaIdsDasEmpresasPermitidas()
        {
            var usuario = Repositorio.Usuarios.ConsultaUsuarioDaSessao();
            if (usuario == null)
                return Tabela.Select(e => e.Id).ToList();
            return WorkingUnit.GetDb().Banco.Tabela<PermissaoDeAcessoAEmpresaBO>().Where(p => p.IdUsuario == usuario.Id).Select(p => p.IdEmpresa).ToList();
        }
    }
}
