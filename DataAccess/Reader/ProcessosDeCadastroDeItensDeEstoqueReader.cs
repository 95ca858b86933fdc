/*
 * Lists item registration processes that match the filter, newest id first, each summarised by
 * ProcessoDeCadastroDeItemDeEstoqueReader.Resumo. A null filter or null fields mean no
 * restriction.
 */
using System.Collections.Generic;
using System.Linq;
using Constants.Constants;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Administracao;

namespace DataAccess.Reader
{
    public class ProcessosDeCadastroDeItensDeEstoqueReader
    {
        /// <summary>Os processos de cadastro de itens de estoque do filtro, dos mais novos aos mais antigos.</summary>
        public List<ProcessoDeCadastroDeItemDeEstoqueDTO> ListaProcessos(FiltroDeProcessosDeCadastroDeItensDeEstoqueDTO filtro)
        {
            filtro = filtro ?? new FiltroDeProcessosDeCadastroDeItensDeEstoqueDTO();
            // User names are loaded once and shared by every summary.
            var nomes = ProcessoDeCadastroDeItemDeEstoqueReader.NomesDosUsuarios();
            var fim = filtro.DataFinal?.Date.AddDays(1);
            // The date filter runs after Resumo because the date is that of the first event, not a
            // stored column. A process with no events gets the default date and is excluded
            // whenever DataInicial is set. The end bound is midnight after DataFinal, exclusive.
            return WorkingUnit.GetDb().Banco.Tabela<ProcessoBO>()
                .Where(p => p.Origem == OrigensDeProcessos.ItemDeEstoque && (filtro.Situacao == null || p.Situacao == filtro.Situacao))
                .Select(p => ProcessoDeCadastroDeItemDeEstoqueReader.Resumo(p, nomes))
                .Where(p => (filtro.DataInicial == null || p.DataEHora >= filtro.DataInicial.Value.Date) && (fim == null || p.DataEHora < fim))
                .OrderByDescending(p => p.Id)
                .ToList();
        }
    }
}
