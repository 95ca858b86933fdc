using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Vendas;
using Newtonsoft.Json;

namespace DataAccess.Reader
{
    /// <summary>Uma nota fiscal de saída.</summary>
    public class NotaFiscalDeSaidaReader
    {
        private static List<T> Tabela<T>() => WorkingUnit.GetDb().Banco.Tabela<T>();

        /// <summary>A nota como o cliente a salva; nulo quando não existe.</summary>
        public NotaFiscalDeSaidaDTO Consulta(int idNota)
        {
            var nota = Tabela<NotaFiscalDeSaidaBO>().FirstOrDefault(n => n.Id == idNota);
            return nota == null ? null : JsonConvert.DeserializeObject<NotaFiscalDeSaidaDTO>(JsonConvert.SerializeObject(nota));
        }

        /// <summary>O XML autorizado guardado na nota, ou null.</summary>
        public string ConsultaArquivoXml(int idNota)
        {
            return Tabela<NotaFiscalDeSaidaBO>().FirstOrDefault(n => n.Id == idNota)?.ArquivoXml;
        }
    }
}
