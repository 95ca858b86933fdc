/*
 * Holds one weighing as plain values: the scale, time, plate, gross weight, tare and net weight.
 * Nothing here derives the net weight from the other two.
 */
using System;

namespace DataTransfer.DTO
{
    public class PesagemDTO
    {
        public int Id { get; set; }
        public int IdBalanca { get; set; }
        public DateTime DataEHora { get; set; }
        public string Placa { get; set; }
        public decimal PesoBruto { get; set; }
        public decimal Tara { get; set; }
        public decimal PesoLiquido { get; set; }
    }
}
