using System;
using System.Collections.Generic;
using System.Linq;
using Domain.Compras;

namespace Domain.Servicos
{
    /// <summary>Nota de débito a um cliente: as despesas feitas por conta dele, a reembolsar.</summary>
    public class NotaDeDebitoBO : BasicBO
    {
        public DateTime Data { get; set; }
        public int IdCliente { get; set; }
        public List<DespesaAReembolsar> Despesas { get; set; } = new List<DespesaAReembolsar>();

        /// <summary>Lança (ou atualiza) a nota fiscal de compra como despesa a reembolsar.</summary>
        public void LancaDespesaAReembolsar(NotaFiscalDeCompraBO nota)
        {
            Despesas.RemoveAll(d => d.IdNotaFiscalDeCompra == nota.Id);
            Despesas.Add(new DespesaAReembolsar { IdNotaFiscalDeCompra = nota.Id, Data = nota.DataDeEntrada, Valor = nota.ValorLiquido });
        }

        public class DespesaAReembolsar
        {
            public int IdNotaFiscalDeCompra { get; set; }
            public DateTime Data { get; set; }
            public decimal Valor { get; set; }
        }
    }
}
