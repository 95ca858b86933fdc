/*
 * Turns fuellings into DTOs with their stock cost. Both methods read through a new Repositorio and
 * pass each fuelling to GeraDTO, which looks up its stock movement by origin and fuelling id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Frota;

namespace DataAccess.Reader
{
    /// <summary>Abastecimentos com o custo médio e o valor da sua baixa de estoque.</summary>
    public class AbastecimentoDeCombustivelReader
    {
        public List<AbastecimentoDeCombustivelDTO> ListaAbastecimentos(DateTime dataInicial, DateTime dataFinal)
        {
            var repositorio = new Repositorio();
            // Each call uses a new Repositorio, and its repositories are built on each property
            // read. The fuelling list and every movement lookup therefore use separate repository
            // objects, with one lookup per fuelling.
            return repositorio.AbastecimentosDeCombustiveis.ListaAbastecimentos(dataInicial, dataFinal).Select(a => GeraDTO(repositorio, a)).ToList();
        }

        /// <summary>O abastecimento, ou null.</summary>
        public AbastecimentoDeCombustivelDTO ConsultaAbastecimento(int id)
        {
            var repositorio = new Repositorio();
            var abastecimento = repositorio.AbastecimentosDeCombustiveis.ConsultaAbastecimento(id);
            // Returns null when the fuelling does not exist, without looking up any movement.
            return abastecimento == null ? null : GeraDTO(repositorio, abastecimento);
        }

        private static AbastecimentoDeCombustivelDTO GeraDTO(Repositorio repositorio, AbastecimentoDeCombustivelBO a)
        {
            // Takes one movement through Consulta rather than a sum. With none, CustoMedio and
            // ValorTotal are 0, not null.
            var movimento = repositorio.MovimentosDeEstoque.Consulta(AbastecimentoDeCombustivelBO.OrigemDoMovimento, a.Id);
            return new AbastecimentoDeCombustivelDTO
            {
                Id = a.Id,
                TimeStamp = a.TimeStamp,
                DataReferencia = a.DataReferencia,
                IdLocalDeArmazenagem = a.IdLocalDeArmazenagem,
                IdItemDeEstoque = a.IdItemDeEstoque,
                IdItemDeImobilizado = a.IdItemDeImobilizado,
                Quantidade = a.Quantidade,
                Odometro = a.Odometro,
                Horimetro = a.Horimetro,
                Motorista = a.Motorista,
                IdContaDebito = a.IdContaDebito,
                IdCentroDeCusto = a.IdCentroDeCusto,
                CustoMedio = movimento?.CustoMedio ?? 0,
                ValorTotal = movimento?.Valor ?? 0,
                Origem = a.Origem,
                IdExterno = a.IdExterno
            };
        }
    }
}
