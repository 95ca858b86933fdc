using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Vendas;

namespace DataAccess.Repository
{
    public class NotaFiscalDeSaidaRepository : BasicRepository<NotaFiscalDeSaidaBO>
    {
        public NotaFiscalDeSaidaRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public NotaFiscalDeSaidaBO Consulta(int id)
        {
            return ConsultaPorId(id);
        }

        /// <summary>O maior número de nota da inscrição estadual, ou 0.</summary>
        public int ConsultaNumeroDaUltimaNota(int idInscricaoEstadual)
        {
            return Linhas.Where(n => n.IdInscricaoEstadual == idInscricaoEstadual).Select(n => n.NumeroNotaFiscal).DefaultIfEmpty(0).Max();
        }

        public List<NotaFiscalDeSaidaBO> ListaNotas()
        {
            return Linhas.ToList();
        }

        /// <summary>Inclui a nota nova; os itens sem Id recebem o seguinte ao maior da nota.</summary>
        public void Salva(NotaFiscalDeSaidaBO nota)
        {
            foreach (var item in nota.Itens.Where(i => i.Id == 0))
                item.Id = nota.Itens.Max(i => i.Id) + 1;
            Inclui(nota);
        }
    }
}
