using System.Collections.Generic;

namespace Domain.Estoques
{
    public class LocalDeArmazenagemBO : BasicBO
    {
        public string Nome { get; set; }

        public int IdEmpresa { get; set; }
        /// <summary>Os usuários que podem usar o local; vazia, todos.</summary>
        public List<int> IdsUsuarios { get; set; } = new List<int>();
    }
}
