using System;

namespace DataTransfer.DTO
{
    /// <summary>Filtro da lista de processos; um campo nulo não filtra.</summary>
    public class FiltroDeProcessosDeCadastroDeItensDeEstoqueDTO
    {
        /// <summary>Uma das SituacoesDeProcessos.</summary>
        public string Situacao { get; set; }

        /// <summary>Período da abertura do processo (data do primeiro evento).</summary>
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
    }
}
