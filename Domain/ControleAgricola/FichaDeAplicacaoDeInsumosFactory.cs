/*
 * Builds a new application sheet for an insumo application event sent from the mobile app. Year
 * and farm come from the lavoura, and the storage location and day come from the event. Both event
 * overloads read the same two fields and share one private builder.
 */
using System;
using RemoteMobileDataTransfer.Events;

namespace Domain.ControleAgricola
{
    /// <summary>A ficha nova de uma aplicação do aplicativo: ano e fazenda da lavoura, local e dia da aplicação.</summary>
    public class FichaDeAplicacaoDeInsumosFactory
    {
        public FichaDeAplicacaoDeInsumosBO CriaFicha(string nomeDoUsuario, LavouraBO lavoura, AplicacaoDeInsumoIncluida evento)
        {
            return CriaFicha(nomeDoUsuario, lavoura, evento.IdLocalDeArmazenagem, evento.Data);
        }

        public FichaDeAplicacaoDeInsumosBO CriaFicha(string nomeDoUsuario, LavouraBO lavoura, AplicacaoDeInsumoAlterada evento)
        {
            return CriaFicha(nomeDoUsuario, lavoura, evento.IdLocalDeArmazenagem, evento.Data);
        }

        private FichaDeAplicacaoDeInsumosBO CriaFicha(string nomeDoUsuario, LavouraBO lavoura, int idLocal, DateTime data)
        {
            // Date drops the time of day, so events at 08:00 and 17:30 on the same day give the
            // same DataDaAplicacao.
            return new FichaDeAplicacaoDeInsumosBO
            {
                IdAnoAgricola = lavoura.IdAnoAgricola,
                IdFazenda = lavoura.IdFazenda,
                IdLocalDeArmazenagem = idLocal,
                DataDaAplicacao = data.Date,
                Responsavel = nomeDoUsuario
            };
        }
    }
}
