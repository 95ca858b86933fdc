/*
 * Reads a service order as a full DTO with the names of its farm, operation, fields and inputs. It
 * also suggests an input withdrawal for an order, working through the Repositorio. The order's
 * balance gives the inputs still to withdraw. Current stock of those items in the permitted
 * locations is then read, and the location holding the largest total quantity is chosen.
 */
using System;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Estoques;

namespace DataAccess.Reader
{
    public class OrdemDeServicoReader
    {
        /// <summary>A ordem com os nomes da fazenda, operação, lavouras e insumos; nula quando não existe.</summary>
        public OrdemDeServicoDTO ConsultaOrdem(int idOrdem)
        {
            var ordem = WorkingUnit.GetDb().Banco.Tabela<OrdemDeServicoBO>().FirstOrDefault(o => o.Id == idOrdem);
            return ordem == null ? null : ParaDTO(ordem);
        }

        /// <summary>
        /// O que falta retirar de cada insumo da ordem, do local permitido com o maior saldo desses
        /// itens, na data de hoje; nula quando a ordem não existe.
        /// </summary>
        public MovimentacaoDeInsumosDTO ConsultaSugestaoDeRetiradaDeInsumos(int idOrdem)
        {
            var repositorio = new Repositorio();
            // The order comes from the repository's order reader, whose result carries the Balanco
            // used below.
            var ordem = repositorio.OrdensDeServicos.ConsultaOrdem(idOrdem);
            if (ordem == null)
                return null;
            // Only inputs with a positive remaining quantity are kept. If none remain, the
            // suggestion has no items and the balance query covers no item.
            var itens = ordem.Balanco.Itens.Where(i => i.SaldoARetirar > 0).ToList();
            var saldos = repositorio.SaldosDeEstoque.ListaSaldosAtuais(repositorio.LocaisDeArmazenagem.ListaIdsDosLocaisPermitidos(), itens.Select(i => i.IdItemDeEstoque)).Values;
            return new MovimentacaoDeInsumosDTO
            {
                IdOrdemDeServico = idOrdem,
                Data = DateTime.Today,
                IdLocalDeArmazenagem = saldos.GroupBy(s => s.IdLocalDeArmazenagem).OrderByDescending(g => g.Sum(s => s.Quantidade)).Select(g => g.Key).FirstOrDefault(),
                Itens = itens.Select(i => new ItemDeMaterialDTO { IdItemDeEstoque = i.IdItemDeEstoque, Quantidade = i.SaldoARetirar }).ToList()
            };
        }

        /// <summary>
        /// Copies the order's fields and resolves names through NomesDeCadastros, which gives empty
        /// strings for missing records. Machines are carried only as fixed-asset Ids.
        /// </summary>
        public static OrdemDeServicoDTO ParaDTO(OrdemDeServicoBO ordem)
        {
            return new OrdemDeServicoDTO
            {
                Id = ordem.Id,
                TimeStamp = ordem.TimeStamp,
                Situacao = ordem.Situacao,
                DataDeEmissao = ordem.DataDeEmissao,
                IdAnoAgricola = ordem.IdAnoAgricola,
                Safra = ordem.Safra,
                IdFazenda = ordem.IdFazenda,
                IdCultura = ordem.IdCultura,
                IdOperacaoAgricola = ordem.IdOperacaoAgricola,
                NomeDaFazenda = NomesDeCadastros.Fazenda(ordem.IdFazenda),
                NomeDaOperacao = NomesDeCadastros.Operacao(ordem.IdOperacaoAgricola),
                AreaTotal = ordem.AreaTotal,
                Observacao = ordem.Observacao,
                NumeroDeAprovacoes = ordem.NumeroDeAprovacoes,
                DataDeEncerramento = ordem.DataDeEncerramento,
                ValorPorHa = ordem.ValorPorHa,
                IdOrdemDeCompra = ordem.IdOrdemDeCompra,
                SituacaoDePagamento = ordem.SituacaoDePagamento,
                Lavouras = ordem.Lavouras.Select(l => new OrdemDeServicoDTO.LavouraDTO { IdLavoura = l.IdLavoura, Nome = NomesDeCadastros.Lavoura(l.IdLavoura), Area = l.Area }).ToList(),
                IdsItensDeImobilizado = ordem.Maquinas.Select(m => m.IdItemDeImobilizado).ToList(),
                Insumos = ordem.Insumos.Select(i => new OrdemDeServicoDTO.InsumoDTO { Id = i.Id, IdItemDeEstoque = i.IdItemDeEstoque, Nome = NomesDeCadastros.Item(i.IdItemDeEstoque), Dose = i.Dose, Quantidade = i.Quantidade }).ToList()
            };
        }
    }
}
