/*
 * Event carrying one operation log entry of a service order. Machine, worker, start and end times,
 * fuel and fuelling place are nullable, so an entry may leave any of them unset. Area, hours and
 * fuel quantity are always sent as numbers.
 */
using System;

namespace RemoteMobileDataTransfer.Events
{
    /// <summary>Apontamento de operação numa ordem de serviço (IdApontamento 0: novo).</summary>
    public class ApontamentoDeOrdemDeServicoAtualizado
    {
        public int IdApontamento { get; set; }
        public int IdOrdem { get; set; }
        public int? IdItemDeImobilizado { get; set; }
        public int? IdColaborador { get; set; }
        public DateTime? DataEHoraInicio { get; set; }
        public DateTime? DataEHoraTermino { get; set; }
        public decimal AreaTrabalhada { get; set; }
        public decimal Horas { get; set; }
        public int? IdCombustivel { get; set; }
        public int? IdLocalDeAbastecimento { get; set; }
        public decimal QuantidadeDeCombustivel { get; set; }
    }
}
