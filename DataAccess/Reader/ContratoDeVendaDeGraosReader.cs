/*
 * Lists grain sale contracts as anonymous objects for several filters. Each public method only
 * builds a predicate and hands it to Lista. Lista filters the whole table in memory, orders by
 * contract date and then number, and adds the client name and the balance still to deliver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.Vendas;

namespace DataAccess.Reader
{
    /// <summary>Contratos de venda de grãos, com o saldo a entregar.</summary>
    public class ContratoDeVendaDeGraosReader
    {
        private static List<T> Tabela<T>() => WorkingUnit.GetDb().Banco.Tabela<T>();

        /// <summary>
        /// Scans the client/supplier table once per contract. A missing client gives a null name.
        /// </summary>
        private static string NomeDe(int id) => Tabela<ClienteFornecedorBO>().FirstOrDefault(c => c.Id == id)?.Nome;

        public List<object> ListaContratosDoAno(int idAnoAgricola)
        {
            return Lista(c => c.IdAnoAgricola == idAnoAgricola);
        }

        public List<object> ListaContratos(int idEmpresa, int idCliente, int idAnoAgricola, int idItemDeEstoque)
        {
            return Lista(c => c.IdEmpresa == idEmpresa && c.IdCliente == idCliente && c.IdAnoAgricola == idAnoAgricola && c.IdItemDeEstoque == idItemDeEstoque);
        }

        /// <summary>Os contratos em aberto com entrega autorizada e saldo a entregar.</summary>
        public List<object> ListaContratosComEntregaAutorizada(int idItemDeEstoque, int idCliente, int idAnoAgricola)
        {
            // A contract qualifies only if delivery is authorized, it is not closed, and its
            // quantity exceeds the quantity delivered. A fully delivered contract is left out even
            // while still open.
            return Lista(c => c.IdItemDeEstoque == idItemDeEstoque && c.IdCliente == idCliente && c.IdAnoAgricola == idAnoAgricola && c.IsEntregaAutorizada && !c.IsEncerrado && c.Quantidade > c.QuantidadeEntregue);
        }

        public List<object> ListaContratosDaEmpresaECliente(int idEmpresa, int idCliente)
        {
            return Lista(c => c.IdEmpresa == idEmpresa && c.IdCliente == idCliente);
        }

        private static List<object> Lista(Func<ContratoDeVendaDeGraosBO, bool> filtro)
        {
            // Saldo example: 1000 contracted and 400 delivered gives 600.
            return Tabela<ContratoDeVendaDeGraosBO>().Where(filtro).OrderBy(c => c.DataDoContrato).ThenBy(c => c.Numero)
                .Select(c => (object)new { c.Id, c.Numero, c.DataDoContrato, c.IdEmpresa, c.IdCliente, NomeDoCliente = NomeDe(c.IdCliente), c.IdAnoAgricola, c.IdItemDeEstoque, c.Quantidade, c.QuantidadeEntregue, Saldo = c.Quantidade - c.QuantidadeEntregue, c.PrecoUnitario, c.IsEntregaAutorizada, c.IsEncerrado })
                .ToList();
        }
    }
}
