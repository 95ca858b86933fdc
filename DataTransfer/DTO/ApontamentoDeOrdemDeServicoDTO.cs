/*
 * Holds one operation entry of a service order: the optional machine (imobilizado item) and
 * worker, start and end times, the area and hours worked, and any fuel drawn, with its storage
 * location, quantity and value.
 */
using System;

namespace DataTransfer.DTO
{
    /// <summary>Apontamento de operação numa ordem de serviço, com o combustível abastecido e o seu valor.</summary>
    public class ApontamentoDeOrdemDeServicoDTO
    {
        public int Id { get; set; }
        public int IdOrdemDeServico { get; set; }
        public int? IdItemDeImobilizado { get; set; }
        public int? IdColaborador { get; set; }
        public DateTime? DataEHoraInicio { get; set; }
        public DateTime? DataEHoraTermino { get; set; }
        public decimal AreaTrabalhada { get; set; }
        public decimal Horas { get; set; }
        public int? IdCombustivel { get; set; }
        public int? IdLocalDeAbastecimento { get; set; }
        public decimal QuantidadeDeCombustivel { get; set; }
        public decimal ValorDoCombustivel { get; set; }
    }
}
