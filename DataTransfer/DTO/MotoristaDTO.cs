/*
 * Driver summary: name, a list of plates that starts empty, and a load count.
 */
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    public class MotoristaDTO
    {
        public string Nome { get; set; }

        public List<string> Placas { get; set; } = new List<string>();

        public int NumeroDeCargas { get; set; }
    }
}
