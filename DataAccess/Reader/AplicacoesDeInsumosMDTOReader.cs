/*
 * Flattens every application of every input-application sheet into one list for the mobile app.
 * The date, farm and storage place come from the sheet, and the plot, item and quantities come
 * from each application. Names come from NomesDeCadastros.
 */
using System.Linq;
using DataAccess.Context;
using Domain.ControleAgricola;
using RemoteMobileDataTransfer.DTO;

namespace DataAccess.Reader
{
    public class AplicacoesDeInsumosMDTOReader
    {
        /// <summary>Todas as aplicações das fichas, por data, com o Uid que o aplicativo usa para alterá-las.</summary>
        public AplicacoesDeInsumosMDTO ListaAplicacoes()
        {
            var fichas = WorkingUnit.GetDb().Banco.Tabela<FichaDeAplicacaoDeInsumosBO>();
            // Ordered by sheet date, then sheet Id, then application Id within each sheet. There
            // is no filter, so every sheet in the database is listed.
            return new AplicacoesDeInsumosMDTO
            {
                Aplicacoes = fichas.OrderBy(f => f.DataDaAplicacao).ThenBy(f => f.Id)
                    .SelectMany(f => f.Aplicacoes.OrderBy(a => a.Id).Select(a => new AplicacoesDeInsumosMDTO.AplicacaoMDTO
                    {
                        UidAplicacao = a.Uid,
                        IdFicha = f.Id,
                        Data = f.DataDaAplicacao,
                        IdFazenda = f.IdFazenda,
                        IdLocalDeArmazenagem = f.IdLocalDeArmazenagem,
                        IdLavoura = a.IdLavoura,
                        Lavoura = NomesDeCadastros.Lavoura(a.IdLavoura),
                        IdItemDeEstoque = a.IdItemDeEstoque,
                        Item = NomesDeCadastros.Item(a.IdItemDeEstoque),
                        Area = a.Area,
                        Dose = a.Dose,
                        QuantidadeTotal = a.QuantidadeTotal
                    })).ToList()
            };
        }
    }
}
