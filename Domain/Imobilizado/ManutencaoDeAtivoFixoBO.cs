/*
 * Records one maintenance job on an asset, together with the parts and services it cost. Atualiza
 * checks the asset, the type and every item before it assigns anything, so a rejected DTO leaves
 * the object unchanged. The total is recomputed from the items on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using Newtonsoft.Json;

namespace Domain.Imobilizado
{
    /// <summary>
    /// Manutenção (preventiva ou corretiva) feita num item do imobilizado, com as peças e os serviços
    /// que custou.
    /// </summary>
    public class ManutencaoDeAtivoFixoBO : BasicBO
    {
        /// <summary>
        /// Matched exactly, including case, against the DTO's Tipo.
        /// </summary>
        public static readonly string[] Tipos = { "Preventiva", "Corretiva" };

        public int IdItemDeImobilizado { get; set; }
        public DateTime Data { get; set; }
        public string Tipo { get; set; }
        public string Descricao { get; set; }
        public List<ItemBO> Itens { get; set; } = new List<ItemBO>();

        [JsonIgnore]
        public decimal ValorTotal
        {
            // Adds the per-item totals, each already rounded; a job with no items totals 0.
            get { return Itens.Sum(i => i.ValorTotal); }
        }

        public void Atualiza(ManutencaoDeAtivoFixoDTO dto)
        {
            if (Repositorio.ItensDoImobilizado.Consulta(dto.IdItemDeImobilizado) == null)
                throw new InvalidOperationException(string.Format("Item do imobilizado {0} não encontrado!", dto.IdItemDeImobilizado));
            if (!Tipos.Contains(dto.Tipo))
                throw new InvalidOperationException("Informe o tipo da manutenção (Preventiva ou Corretiva)!");
            // A missing item list is treated as an empty job.
            var itens = dto.Itens ?? new List<ManutencaoDeAtivoFixoDTO.ItemDTO>();
            // A unit value of zero is accepted; only a negative one is rejected.
            if (itens.Any(i => i.Quantidade <= 0 || i.ValorUnitario < 0))
                throw new InvalidOperationException("A quantidade de cada item da manutenção deve ser maior que zero e o valor não pode ser negativo!");

            IdItemDeImobilizado = dto.IdItemDeImobilizado;
            Data = dto.Data;
            Tipo = dto.Tipo;
            Descricao = dto.Descricao?.Trim();
            // Replaces the whole list, so items left out of the DTO disappear; ids are taken from
            // the DTO as given.
            Itens = itens.Select(i => new ItemBO { Id = i.Id, Descricao = i.Descricao?.Trim(), Quantidade = i.Quantidade, ValorUnitario = i.ValorUnitario }).ToList();
        }

        /// <summary>Peça ou serviço da manutenção.</summary>
        public class ItemBO
        {
            public int Id { get; set; }
            public string Descricao { get; set; }
            public decimal Quantidade { get; set; }
            public decimal ValorUnitario { get; set; }

            [JsonIgnore]
            public decimal ValorTotal
            {
                // Example: 2.5 × 10.333 = 25.8325, which rounds to 25.83 with Math.Round's default
                // midpoint-to-even rule.
                get { return Math.Round(Quantidade * ValorUnitario, 2); }
            }
        }
    }
}
