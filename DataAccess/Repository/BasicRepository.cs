using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain;
using Newtonsoft.Json;

namespace DataAccess.Repository
{
    /// <summary>
    /// Tabela de um tipo de objeto no banco da unidade de trabalho.
    /// </summary>
    public class BasicRepository<T> where T : BasicBO
    {
        protected Repositorio Repositorio { get; }

        public BasicRepository(Repositorio repositorio)
        {
            Repositorio = repositorio;
        }

        protected List<T> Tabela
        {
            get { return WorkingUnit.GetDb().Banco.Tabela<T>(); }
        }

        protected IEnumerable<T> Linhas
        {
            get { return Repositorio == null ? Tabela : Tabela.Select(Associa); }
        }

        protected T Associa(T objeto)
        {
            if (objeto != null && Repositorio != null)
                objeto.Repositorio = Repositorio;
            return objeto;
        }

        /// <summary>Cópias das linhas por Id, para um cache que não altere a tabela.</summary>
        protected Dictionary<int, T> CopiaDasLinhas()
        {
            return JsonConvert.DeserializeObject<List<T>>(JsonConvert.SerializeObject(Tabela)).ToDictionary(o => o.Id);
        }

        protected T ConsultaPorId(int id)
        {
            return Associa(Tabela.FirstOrDefault(o => o.Id == id));
        }

        /// <summary>Inclui o objeto com Id = maior Id + 1 quando ele ainda não está na tabela.</summary>
        protected void Inclui(T objeto)
        {
            var tabela = Tabela;
            if (tabela.Contains(objeto))
                return;
            if (objeto.Id == 0)
                objeto.Id = tabela.Count == 0 ? 1 : tabela.Max(o => o.Id) + 1;
            else
                tabela.RemoveAll(o => o.Id == objeto.Id);
            tabela.Add(Associa(objeto));
        }

        protected void Remove(int id)
        {
            Tabela.RemoveAll(o => o.Id == id);
        }
    }
}
