/*
 * Purchase invoices, found by supplier with number and series, by supplier with access key, by Id,
 * by period, or by a fixed asset item named in their lines. SalvaNota numbers new lines before
 * Inclui, so line Ids stay unique across all invoices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Compras;
using Domain.interfaces;

namespace DataAccess.Repository
{
    public class NotaFiscalDeCompraRepository : BasicRepository<NotaFiscalDeCompraBO>
    {
        public NotaFiscalDeCompraRepository(Repositorio repositorio) : base(repositorio)
        {
        }

        public NotaFiscalDeCompraBO ConsultaNota(int idFornecedor, int numero, string serie)
        {
            // Series is compared exactly, so case and spaces must match.
            return Linhas.FirstOrDefault(n => n.IdFornecedor == idFornecedor && n.NumeroNotaFiscal == numero && n.SerieNotaFiscal == serie);
        }

        /// <summary>Null para uma chave vazia: notas sem chave não se repetem por ela.</summary>
        public NotaFiscalDeCompraBO ConsultaNota(int idFornecedor, string chaveDeAcesso)
        {
            if (string.IsNullOrWhiteSpace(chaveDeAcesso))
                return null;
            // The key must match exactly and belong to the same supplier.
            return Linhas.FirstOrDefault(n => n.IdFornecedor == idFornecedor && n.ChaveDeAcesso == chaveDeAcesso);
        }

        public NotaFiscalDeCompraBO ConsultaNota(int idNota, IRepositorio repositorio)
        {
            // Reads Tabela directly instead of ConsultaPorId and attaches the given repository to
            // the invoice found.
            var nota = Tabela.FirstOrDefault(n => n.Id == idNota);
            if (nota != null)
                nota.Repositorio = repositorio;
            return nota;
        }

        public List<NotaFiscalDeCompraBO> ListaNotas(List<int> ids)
        {
            return Linhas.Where(n => ids.Contains(n.Id)).ToList();
        }

        /// <summary>As notas da empresa com data de entrada no período.</summary>
        public List<NotaFiscalDeCompraBO> ListaNotasDoPeriodo(int idEmpresa, DateTime dataInicial, DateTime dataFinal)
        {
            // Only dates are compared, with both ends included. An invoice entered at 18:00 on the
            // final day still counts.
            return Linhas.Where(n => n.IdEmpresa == idEmpresa && n.DataDeEntrada.Date >= dataInicial.Date && n.DataDeEntrada.Date <= dataFinal.Date).ToList();
        }

        public List<NotaFiscalDeCompraBO> ListaNotasRelacionadasAItemDeImobilizado(int idItemDeImobilizado)
        {
            // Matches invoices with at least one line tied to the item.
            return Linhas.Where(n => n.Itens.Any(i => i.IdItemDeImobilizado == idItemDeImobilizado)).ToList();
        }

        /// <summary>Inclui ou substitui a nota; os itens novos recebem Ids únicos entre todas as notas.</summary>
        public void SalvaNota(NotaFiscalDeCompraBO nota)
        {
            var proximo = Tabela.SelectMany(n => n.Itens).Concat(nota.Itens).Select(i => i.Id).DefaultIfEmpty(0).Max();
            foreach (var item in nota.Itens.Where(i => i.Id == 0))
                item.Id = ++proximo;
            Inclui(nota);
        }
    }
}
