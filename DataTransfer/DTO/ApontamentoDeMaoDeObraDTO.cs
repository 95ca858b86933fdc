/*
 * Holds one labor entry for a service order: collaborator Id and name, date, hours, production and
 * a free-text note.
 */
using System;

namespace DataTransfer.DTO
{
    public class ApontamentoDeMaoDeObraDTO
    {
        public int Id { get; set; }
        public int IdOrdemDeServico { get; set; }
        public int IdColaborador { get; set; }
        public string NomeDoColaborador { get; set; }
        public DateTime Data { get; set; }
        public decimal Horas { get; set; }
        public decimal Producao { get; set; }
        public string Observacao { get; set; }
    }
}
