using System;
using DataTransfer.DTO;

namespace Domain.ControleAgricola
{
    /// <summary>
    /// Apontamento de mão de obra: as horas e a produção (área trabalhada, ha) de um colaborador numa
    /// ordem de serviço, num dia.
    /// </summary>
    public class ApontamentoDeMaoDeObraBO : BasicBO
    {
        public int IdOrdemDeServico { get; set; }
        public int IdColaborador { get; set; }
        public DateTime Data { get; set; }
        public decimal Horas { get; set; }
        public decimal Producao { get; set; }
        public string Observacao { get; set; }

        /// <summary>Recusa a ordem ou o colaborador inexistentes e as horas ou a produção negativas.</summary>
        public void Atualiza(ApontamentoDeMaoDeObraDTO dto)
        {
            if (Repositorio.OrdensDeServicos.ConsultaOrdem(dto.IdOrdemDeServico) == null)
                throw new InvalidOperationException("Ordem de serviço não encontrada!");
            if (Repositorio.Colaboradores.Consulta(dto.IdColaborador) == null)
                throw new InvalidOperationException("Colaborador não encontrado!");
            if (dto.Horas < 0 || dto.Producao < 0)
                throw new InvalidOperationException("As horas e a produção não podem ser negativas!");
            IdOrdemDeServico = dto.IdOrdemDeServico;
            IdColaborador = dto.IdColaborador;
            Data = dto.Data.Date;
            Horas = dto.Horas;
            Producao = dto.Producao;
            Observacao = dto.Observacao;
        }
    }
}
