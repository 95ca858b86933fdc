using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using Domain.Evento;
using Newtonsoft.Json;

namespace Domain.Estoques
{
    /// <summary>
    /// Transferência de estoque: a quantidade sai da ficha do local de origem pelo custo médio e
    /// entra, com o mesmo valor, na ficha do local de destino (mesmo item e lote).
    /// </summary>
    public class TransferenciaDeEstoqueBO : BasicBO
    {
        private const string OrigemDoDocumento = "Transferência";

        public DateTime DataReferencia { get; set; }
        public int IdLocalDeOrigem { get; set; }
        public int IdLocalDeDestino { get; set; }
        public int IdItemDeEstoque { get; set; }
        public int? IdLote { get; set; }
        public decimal Quantidade { get; set; }

        /// <summary>O lote de IdLote, lido por Atualiza.</summary>
        [JsonIgnore]
        public LoteDeEstoqueBO Lote { get; set; }

        public void Atualiza(TransferenciaDeEstoqueDTO dto)
        {
            DataReferencia = dto.DataReferencia.Date;
            IdLocalDeOrigem = dto.IdLocalDeOrigem;
            IdLocalDeDestino = dto.IdLocalDeDestino;
            IdItemDeEstoque = dto.IdItemDeEstoque;
            IdLote = dto.IdLote;
            Quantidade = dto.Quantidade;
            Lote = IdLote == null ? null : Repositorio.LotesDeEstoque.ConsultaLote(IdLote.Value) ?? throw new InvalidOperationException("Lote não encontrado!");
        }

        public void Valida()
        {
            if (Repositorio.ItensDeEstoque.Consulta(IdItemDeEstoque) == null)
                throw new InvalidOperationException("Item de estoque não encontrado!");
            if (IdLocalDeOrigem == 0 || IdLocalDeDestino == 0)
                throw new InvalidOperationException("Informe os locais de origem e de destino!");
            if (IdLocalDeOrigem == IdLocalDeDestino)
                throw new InvalidOperationException("Os locais de origem e de destino devem ser diferentes!");
            if (Quantidade <= 0)
                throw new InvalidOperationException("A quantidade transferida deve ser maior que zero!");
            if (Lote != null && Lote.IdItemDeEstoque != IdItemDeEstoque)
                throw new InvalidOperationException("O lote " + Lote.Numero + " não é do item transferido!");
        }

        /// <summary>
        /// Lança a saída na ficha de origem (pelo custo médio) e a entrada de mesma quantidade e
        /// valor na ficha de destino; devolve os eventos das duas fichas recalculadas.
        /// </summary>
        public List<EventoBO> TransfereEstoque(List<FichaDeEstoqueBO> fichas)
        {
            var origem = Ficha(fichas, IdLocalDeOrigem);
            var destino = Ficha(fichas, IdLocalDeDestino);
            var saida = origem.Saida(OrigemDoDocumento, Id, DataReferencia, Quantidade);
            destino.Entrada(OrigemDoDocumento, Id, DataReferencia, Quantidade, saida.Valor);
            return origem.Recalcula().Concat(destino.Recalcula()).ToList();
        }

        private FichaDeEstoqueBO Ficha(List<FichaDeEstoqueBO> fichas, int idLocal)
        {
            return fichas.FirstOrDefault(f => f.IdLocalDeArmazenagem == idLocal && f.IdItemDeEstoque == IdItemDeEstoque && f.IdLote == IdLote)
                ?? throw new InvalidOperationException("Ficha de estoque do local " + idLocal + " não encontrada!");
        }
    }
}
