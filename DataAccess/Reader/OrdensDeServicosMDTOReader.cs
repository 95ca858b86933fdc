/*
 * Builds the mobile transfer payload of open service orders. It loads every order whose situation
 * is neither "Encerrada" nor "Cancelada", ordered by issue date and then id. Each order becomes an
 * order record with the farm and operation names and one line per input taken from the order's
 * balance. A single Repositorio instance is attached to every order before its Balanco is read.
 */
using System.Linq;
using DataAccess.Context;
using Domain.Estoques;
using RemoteMobileDataTransfer.DTO;

namespace DataAccess.Reader
{
    public class OrdensDeServicosMDTOReader
    {
        /// <summary>As ordens nem encerradas nem canceladas, com o previsto, o retirado e o saldo a retirar de cada insumo.</summary>
        public OrdensDeServicosMDTO ListaOrdens()
        {
            // One repository is shared by all orders of this call and is assigned to each order in
            // the projection below.
            var repositorio = new Repositorio();
            // ThenBy on Id gives orders issued on the same date a fixed order.
            var ordens = WorkingUnit.GetDb().Banco.Tabela<OrdemDeServicoBO>().Where(o => o.Situacao != "Encerrada" && o.Situacao != "Cancelada")
                .OrderBy(o => o.DataDeEmissao).ThenBy(o => o.Id).ToList();
            return new OrdensDeServicosMDTO
            {
                Ordens = ordens.Select(o =>
                {
                    // This assignment runs before the initializer reads o.Balanco, so every
                    // balance is read with the repository already set.
                    o.Repositorio = repositorio;
                    // IsTerceirizada is true exactly when the order references a purchase order.
                    // The input lines follow the order of Balanco.Itens, and each line carries its
                    // planned, withdrawn and remaining quantities.
                    return new OrdensDeServicosMDTO.OrdemMDTO
                    {
                        IdOrdem = o.Id,
                        DataDeEmissao = o.DataDeEmissao,
                        IdFazenda = o.IdFazenda,
                        Fazenda = NomesDeCadastros.Fazenda(o.IdFazenda),
                        IdOperacaoAgricola = o.IdOperacaoAgricola,
                        Operacao = NomesDeCadastros.Operacao(o.IdOperacaoAgricola),
                        Situacao = o.Situacao,
                        NumeroDeAprovacoes = o.NumeroDeAprovacoes,
                        IsTerceirizada = o.IdOrdemDeCompra != null,
                        Insumos = o.Balanco.Itens.Select(i => new OrdensDeServicosMDTO.InsumoMDTO
                        {
                            IdItemDeEstoque = i.IdItemDeEstoque,
                            Item = NomesDeCadastros.Item(i.IdItemDeEstoque),
                            QuantidadePrevista = i.QuantidadePrevista,
                            QuantidadeRetirada = i.QuantidadeRetirada,
                            SaldoARetirar = i.SaldoARetirar
                        }).ToList()
                    };
                }).ToList()
            };
        }
    }
}
