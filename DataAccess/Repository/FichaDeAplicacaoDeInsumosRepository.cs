/*
 * Stores application sheets for farm inputs and numbers the applications inside them. SalvaFicha
 * first passes the sheet to Inclui, then scans the applications of every stored sheet for the
 * largest Id, gives each application still at Id 0 the next number and ties every application to
 * the sheet's Id. A sheet is found by Id or by year, farm, location and day, and a single
 * application is found by its Uid across all sheets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.ControleAgricola;

namespace DataAccess.Repository
{
    /// <summary>Fichas de aplicação gravadas com as suas aplicações; cada aplicação recebe um Id único entre todas as fichas.</summary>
    public class FichaDeAplicacaoDeInsumosRepository : BasicRepository<FichaDeAplicacaoDeInsumosBO>
    {
        public FichaDeAplicacaoDeInsumosRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public FichaDeAplicacaoDeInsumosBO ConsultaFicha(int id)
        {
            return ConsultaPorId(id);
        }

        /// <summary>A ficha do ano, fazenda, local e dia; nula quando não existe.</summary>
        public FichaDeAplicacaoDeInsumosBO ConsultaFicha(int idAnoAgricola, int idFazenda, int idLocalDeArmazenagem, DateTime data)
        {
            // The time part of data is dropped, but DataDaAplicacao is compared as stored, so a
            // sheet whose date carries a time never matches.
            return Linhas.FirstOrDefault(f => f.IdAnoAgricola == idAnoAgricola && f.IdFazenda == idFazenda && f.IdLocalDeArmazenagem == idLocalDeArmazenagem && f.DataDaAplicacao == data.Date);
        }

        public FichaDeAplicacaoDeInsumosBO.Aplicacao ConsultaAplicacao(Guid uid)
        {
            // Searches the applications of every sheet in Tabela; returns null when no Uid
            // matches.
            return Tabela.SelectMany(f => f.Aplicacoes).FirstOrDefault(a => a.Uid == uid);
        }

        public void SalvaFicha(FichaDeAplicacaoDeInsumosBO ficha)
        {
            Inclui(ficha);
            // The largest Id is taken after Inclui. DefaultIfEmpty(0) makes the first application
            // ever get 1; with stored Ids 3 and 7, two new applications get 8 and 9.
            var proximo = Tabela.SelectMany(f => f.Aplicacoes).Select(a => a.Id).DefaultIfEmpty(0).Max();
            foreach (var aplicacao in ficha.Aplicacoes)
            {
                if (aplicacao.Id == 0)
                    aplicacao.Id = ++proximo;
                // Set on every application, new or old, from ficha.Id as it stands after Inclui.
                aplicacao.IdFicha = ficha.Id;
            }
        }

        public void SalvaFichas(IEnumerable<FichaDeAplicacaoDeInsumosBO> fichas)
        {
            foreach (var ficha in fichas)
                SalvaFicha(ficha);
        }
    }
}
