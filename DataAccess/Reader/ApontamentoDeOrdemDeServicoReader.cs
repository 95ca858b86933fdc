/*
 * Reads one work-order log entry, a type nested in OrdemDeServicoBO, from the open database. It
 * maps the entry to a DTO along with the value of the fuel taken from stock for it.
 */
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Estoques;

namespace DataAccess.Reader
{
    public class ApontamentoDeOrdemDeServicoReader
    {
        /// <summary>O apontamento com o valor da saída do seu combustível; nulo quando não existe.</summary>
        public ApontamentoDeOrdemDeServicoDTO Consulta(int id)
        {
            var banco = WorkingUnit.GetDb().Banco;
            var apontamento = banco.Tabela<OrdemDeServicoBO.ApontamentoBO>().FirstOrDefault(a => a.Id == id);
            if (apontamento == null)
                return null;
            // ValorDoCombustivel adds Valor of every movement with the entry's origin and this id,
            // counting entries and exits alike. It is 0 when there are no such movements.
            return new ApontamentoDeOrdemDeServicoDTO
            {
                Id = apontamento.Id,
                IdOrdemDeServico = apontamento.IdOrdemDeServico,
                IdItemDeImobilizado = apontamento.IdItemDeImobilizado,
                IdColaborador = apontamento.IdColaborador,
                DataEHoraInicio = apontamento.DataEHoraInicio,
                DataEHoraTermino = apontamento.DataEHoraTermino,
                AreaTrabalhada = apontamento.AreaTrabalhada,
                Horas = apontamento.Horas,
                IdCombustivel = apontamento.IdCombustivel,
                IdLocalDeAbastecimento = apontamento.IdLocalDeAbastecimento,
                QuantidadeDeCombustivel = apontamento.QuantidadeDeCombustivel,
                ValorDoCombustivel = banco.Tabela<MovimentoDeEstoqueBO>().Where(m => m.Origem == OrdemDeServicoBO.ApontamentoBO.Origem && m.IdOrigem == id).Sum(m => m.Valor)
            };
        }
    }
}
