using System.Collections.Generic;
using DataAccess.Repository;
using Domain;
using Domain.interfaces;

namespace DataAccess.Context
{
    /// <summary>
    /// Repositórios do banco da unidade de trabalho; SubmitChanges grava quando não há transação aberta.
    /// </summary>
    public class Repositorio : IRepositorio
    {
        public UsuarioRepository Usuarios => new UsuarioRepository(this);
        public PerfilRepository Perfis => new PerfilRepository(this);
        public ParametroDeSistemaRepository ParametrosDeSistema => new ParametroDeSistemaRepository(this);
        public TransacaoRealizadaRepository TransacoesRealizadas => new TransacaoRealizadaRepository(this);

        public void SubmitChanges()
        {
            if (!WorkingUnit.IsTransacaoAberta)
                WorkingUnit.GetDb().Banco.Salva();
        }

        public void Associa<T>(IEnumerable<T> objetos) where T : BasicBO
        {
            foreach (var objeto in objetos)
                objeto.Repositorio = this;
        }
    }
}
