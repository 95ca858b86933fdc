using System;
using System.Linq;
using Constants.Constants;
using DataAccess.Context;
using Domain.Administracao;

namespace DataAccess.Repository
{
    /// <summary>Processos com os seus eventos; os Ids de ambos são dados por quem os cria.</summary>
    public class ProcessoRepository : BasicRepository<ProcessoBO>
    {
        public ProcessoRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public ProcessoBO ConsultaProcesso(int id)
        {
            return AssociaEventos(ConsultaPorId(id));
        }

        /// <summary>O processo pendente do cadastro; nulo quando não há.</summary>
        public ProcessoBO ConsultaProcessoPendente(string origem, int idOrigem)
        {
            return AssociaEventos(Linhas.FirstOrDefault(p => p.Origem == origem && p.IdOrigem == idOrigem && p.Situacao == SituacoesDeProcessos.Pendente));
        }

        public int ProximoIdDeProcesso()
        {
            return Tabela.Select(p => p.Id).DefaultIfEmpty(0).Max() + 1;
        }

        public int ProximoIdDeEvento()
        {
            return Tabela.SelectMany(p => p.Eventos).Select(e => e.Id).DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>Grava o processo com os seus eventos; um evento sem Id recebe o próximo.</summary>
        public void SalvaProcesso(ProcessoBO processo)
        {
            Inclui(processo);
            var proximo = Math.Max(ProximoIdDeEvento(), processo.Eventos.Select(e => e.Id).DefaultIfEmpty(0).Max() + 1);
            foreach (var evento in processo.Eventos)
            {
                if (evento.Id == 0)
                    evento.Id = proximo++;
                evento.IdProcesso = processo.Id;
            }
            AssociaEventos(processo);
        }

        private ProcessoBO AssociaEventos(ProcessoBO processo)
        {
            if (processo != null && Repositorio != null)
                Repositorio.Associa(processo.Eventos);
            return processo;
        }
    }
}
