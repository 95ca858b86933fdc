using System;

namespace DataTransfer.DTO
{
    /// <summary>Encerramento de uma ordem de serviço, com a medição do serviço quando houver.</summary>
    public class EncerramentoDeOrdemDeServicoDTO
    {
        public int IdOrdemDeServico { get; set; }
        public DateTime? DataDeEncerramento { get; set; }
        public MedicaoDTO Medicao { get; set; }

        public class MedicaoDTO
        {
            public decimal Quantidade { get; set; }
            public decimal PrecoUnitario { get; set; }
        }
    }
}
