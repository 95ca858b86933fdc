using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.Estoques;

namespace Domain.Packing
{
    /// <summary>
    /// Ordem de produção de um dia num packing house, por uma ficha técnica. Cada pallet cheio
    /// baixa do estoque do packing house a uva (os quilos do pallet) e as embalagens (por caixa),
    /// valorizadas pelo custo médio, e dá entrada das caixas do produto pela soma desses valores.
    /// </summary>
    public class OrdemDeProducaoPackingBO : BasicBO
    {
        private const string OrigemDoPallet = "Pallet de produção packing";

        public int IdPackingHouse { get; set; }
        public DateTime Data { get; set; }
        public int IdFichaTecnica { get; set; }
        public string Observacao { get; set; }

        /// <summary>A relação da ordem com as suas notas fiscais de saída.</summary>
        public List<int> IdsNotasFiscaisDeSaida { get; set; } = new List<int>();

        public void Atualiza(OrdemDeProducaoPackingDTO dto)
        {
            IdPackingHouse = dto.IdPackingHouse;
            Data = dto.Data.Date;
            IdFichaTecnica = dto.IdFichaTecnica;
            Observacao = dto.Observacao;
            IdsNotasFiscaisDeSaida = (dto.NotasFiscaisDeSaida ?? new List<IdentificadorDTO>()).Select(n => n.Id).Distinct().ToList();
        }

        /// <summary>A saída da uva do pallet (Volume, em quilos); o valor vem da validação dos saldos.</summary>
        public MovimentoDeEstoqueBO BaixaEstoqueDeMateriaPrima(PalletDaProducaoPackingBO pallet)
        {
            return Movimento(pallet, Ficha.IdMateriaPrima, pallet.Volume, false);
        }

        /// <summary>As saídas das embalagens da ficha pelas caixas do pallet; valores como na uva.</summary>
        public List<MovimentoDeEstoqueBO> BaixaEstoqueDeEmbalagens(PalletDaProducaoPackingBO pallet)
        {
            return Ficha.Embalagens.Select(e => Movimento(pallet, e.IdItemDeEstoque, e.QuantidadePorCaixa * pallet.Caixas, false)).ToList();
        }

        /// <summary>A entrada das caixas do produto, pelo valor da uva e das embalagens.</summary>
        public MovimentoDeEstoqueBO GeraEstoqueDeProdutoElaborado(PalletDaProducaoPackingBO pallet, decimal valor)
        {
            var entrada = Movimento(pallet, Ficha.IdProduto, pallet.Caixas, true);
            entrada.Valor = valor;
            return entrada;
        }

        /// <summary>Debita a conta do produto e credita as da uva e das embalagens.</summary>
        public List<LancamentoContabilBO> ContabilizaProducao(PalletDaProducaoPackingBO pallet, MovimentoDeEstoqueBO entradaDoProduto, MovimentoDeEstoqueBO saidaDaMateriaPrima, List<MovimentoDeEstoqueBO> saidasDasEmbalagens)
        {
            var lancamento = new LancamentoContabilBO { Repositorio = Repositorio, Origem = OrigemDoPallet, IdOrigem = pallet.Id, DataReferencia = Data, Historico = "Pallet " + pallet.NumeroDoPallet + " da ordem de produção packing " + Id };
            lancamento.Partidas.AddRange(new[] { entradaDoProduto }.Concat(new[] { saidaDaMateriaPrima }).Concat(saidasDasEmbalagens)
                .Where(m => m.Valor != 0)
                .Select(m => Partida(m.IdItemDeEstoque, m.IsEntrada ? m.Valor : 0, m.IsEntrada ? 0 : m.Valor)));
            lancamento.Valida();
            return new List<LancamentoContabilBO> { lancamento };
        }

        private FichaTecnicaPackingBO Ficha
        {
            get { return Repositorio.FichasTecnicasPacking.ConsultaFicha(IdFichaTecnica) ?? throw new InvalidOperationException("Ficha técnica da ordem de produção " + Id + " não encontrada!"); }
        }

        private MovimentoDeEstoqueBO Movimento(PalletDaProducaoPackingBO pallet, int idItem, decimal quantidade, bool isEntrada)
        {
            var packing = Repositorio.PackingHouses.Consulta(IdPackingHouse) ?? throw new InvalidOperationException("Packing house não encontrado!");
            return new MovimentoDeEstoqueBO
            {
                Origem = OrigemDoPallet,
                IdOrigem = pallet.Id,
                Data = Data,
                IdLocalDeArmazenagem = packing.IdLocalDeArmazenagem,
                IdItemDeEstoque = idItem,
                IsEntrada = isEntrada,
                Quantidade = quantidade,
                Historico = "Pallet " + pallet.NumeroDoPallet + " da ordem de produção packing " + Id
            };
        }

        private LancamentoContabilBO.Partida Partida(int idItem, decimal debito, decimal credito)
        {
            var item = Repositorio.ItensDeEstoque.Consulta(idItem) ?? throw new InvalidOperationException("Item de estoque " + idItem + " não encontrado!");
            var conta = item.IdContaContabil ?? throw new InvalidOperationException("O item de estoque " + item.Nome + " não tem conta contábil!");
            return new LancamentoContabilBO.Partida { IdContaContabil = conta, ValorDebito = debito, ValorCredito = credito };
        }
    }
}
