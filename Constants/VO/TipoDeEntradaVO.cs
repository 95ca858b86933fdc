/*
 * Entry types of supplier notes, each with an id, a display name and two flags. Lookup by id goes
 * through Tipos.
 */
using System.Collections.Generic;
using System.Linq;

namespace Constants.VO
{
    /// <summary>Tipo de entrada de uma nota fiscal de fornecedor; cada tipo é uma só instância, comparável com ==.</summary>
    public class TipoDeEntradaVO
    {
        public int Id { get; private set; }
        public string Nome { get; private set; }
        public bool IsCompativelComOrdemDeCompra { get; private set; }
        public bool IsGestaoDeFrotas { get; private set; }

        private TipoDeEntradaVO(int id, string nome, bool isCompativelComOrdemDeCompra, bool isGestaoDeFrotas)
        {
            Id = id;
            Nome = nome;
            IsCompativelComOrdemDeCompra = isCompativelComOrdemDeCompra;
            IsGestaoDeFrotas = isGestaoDeFrotas;
        }

        /// <summary>
        /// Ids run 1 to 6 with no repeats, which lets Tipo look them up. Only types 1, 2 and 5
        /// accept a purchase order, and only type 2 is for fleet management.
        /// </summary>
        public static readonly TipoDeEntradaVO Compra = new TipoDeEntradaVO(1, "Compra", true, false);
        public static readonly TipoDeEntradaVO CompraParaGestaoDeFrotas = new TipoDeEntradaVO(2, "Compra para gestão de frotas", true, true);
        public static readonly TipoDeEntradaVO DevolucaoDeVenda = new TipoDeEntradaVO(3, "Devolução de venda", false, false);
        public static readonly TipoDeEntradaVO RemessaOuTransferencia = new TipoDeEntradaVO(4, "Remessa ou transferência", false, false);
        public static readonly TipoDeEntradaVO CompraComCFePosteriorEmissaoDeNF = new TipoDeEntradaVO(5, "Compra com CF-e e posterior emissão de NF", true, false);
        public static readonly TipoDeEntradaVO AcobertamentoDeCF = new TipoDeEntradaVO(6, "Acobertamento de CF", false, false);

        public static IEnumerable<TipoDeEntradaVO> Tipos
        {
            // A property rather than a field, so each read builds a new list of the same six
            // instances after they are initialized.
            get { return new List<TipoDeEntradaVO> { Compra, CompraParaGestaoDeFrotas, DevolucaoDeVenda, RemessaOuTransferencia, CompraComCFePosteriorEmissaoDeNF, AcobertamentoDeCF }; }
        }

        /// <summary>Null para um Id desconhecido.</summary>
        public static TipoDeEntradaVO Tipo(int id)
        {
            // A linear search over a new list on each call.
            return Tipos.FirstOrDefault(t => t.Id == id);
        }
    }
}
