/*
 * Reads one labour record from the open database and maps it to a DTO, adding the worker's name
 * from NomesDeCadastros.
 */
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.ControleAgricola;

namespace DataAccess.Reader
{
    public class ApontamentoDeMaoDeObraReader
    {
        /// <summary>O apontamento com o nome do colaborador; nulo quando não existe.</summary>
        public ApontamentoDeMaoDeObraDTO ConsultaApontamento(int id)
        {
            var apontamento = WorkingUnit.GetDb().Banco.Tabela<ApontamentoDeMaoDeObraBO>().FirstOrDefault(a => a.Id == id);
            return apontamento == null ? null : ParaDTO(apontamento);
        }

        /// <summary>
        /// Public and static so other code can map records it already holds. It does no null check,
        /// so a null record throws NullReferenceException.
        /// </summary>
        public static ApontamentoDeMaoDeObraDTO ParaDTO(ApontamentoDeMaoDeObraBO apontamento)
        {
            return new ApontamentoDeMaoDeObraDTO
            {
                Id = apontamento.Id,
                IdOrdemDeServico = apontamento.IdOrdemDeServico,
                IdColaborador = apontamento.IdColaborador,
                NomeDoColaborador = NomesDeCadastros.Colaborador(apontamento.IdColaborador),
                Data = apontamento.Data,
                Horas = apontamento.Horas,
                Producao = apontamento.Producao,
                Observacao = apontamento.Observacao
            };
        }
    }
}
