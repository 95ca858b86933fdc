/*
 * Names a packing machine and the packing house it belongs to; Atualiza trims the name, and a null
 * name stays null.
 */
using DataTransfer.DTO;

namespace Domain.Packing
{
    public class EmbaladeiraBO : BasicBO
    {
        public string Nome { get; set; }
        public int IdPackingHouse { get; set; }

        public void Atualiza(EmbaladeiraDTO dto)
        {
            Nome = dto.Nome?.Trim();
            IdPackingHouse = dto.IdPackingHouse;
        }
    }
}
