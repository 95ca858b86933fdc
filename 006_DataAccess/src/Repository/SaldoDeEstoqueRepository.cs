using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Estoques;

namespace DataAccess.Repository
{
    /// <summary>
    /// Validação dos saldos: refaz as fichas tocadas pelos movimentos, a partir da data mais antiga
    /// de cada uma, e recusa um saldo que fique negativo.
    /// </summary>
    public class SaldoDeEstoqueRepository
    {
        private readonly Repositorio repositorio;

        public SaldoDeEstoqueRepository() : this(new Repositorio())
        {
        }

        public SaldoDeEstoqueRepository(Repositorio repositorio)
        {
            this.repositorio = repositorio;
        }

        public void Valida(IEnumerable<MovimentoDeEstoqueBO> movimentos)
        {
            foreach (var ficha in movimentos.GroupBy(m => m.Chave))
                repositorio.FichasDeEstoque.ConsultaFicha(ficha.Key, ficha.Min(m => m.Data)).Recalcula();
        }

        /// <summary>O saldo da ficha ao fim do dia: quantidade, valor e custo médio (o da ficha).</summary>
        public SaldoDeEstoqueDTO ConsultaSaldo(int idLocal, int idItem, int? idLote, DateTime data)
        {
            var ficha = repositorio.FichasDeEstoque.ConsultaFicha(new FichaDeEstoqueBO.Chave { IdLocalDeArmazenagem = idLocal, IdItemDeEstoque = idItem, IdLote = idLote }, data.Date.AddDays(1));
            return new SaldoDeEstoqueDTO
            {
                Quantidade = ficha.SaldoInicial,
                Valor = ficha.ValorInicial,
                CustoMedio = ficha.SaldoInicial > 0 ? Math.Round(ficha.ValorInicial / ficha.SaldoInicial, 6) : 0
            };
        }

        public void Valida(MovimentoDeEstoqueBO movimento)
        {
            Valida(new[] { movimento });
        }
    }
}
