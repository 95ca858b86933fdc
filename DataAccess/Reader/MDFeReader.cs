using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Vendas;
using Newtonsoft.Json;

namespace DataAccess.Reader
{
    /// <summary>Um manifesto (MDF-e).</summary>
    public class MDFeReader
    {
        private static List<T> Tabela<T>() => WorkingUnit.GetDb().Banco.Tabela<T>();

        /// <summary>O manifesto como o cliente o salva; nulo quando não existe.</summary>
        public MDFeDTO ConsultaMDFe(int id)
        {
            var mdfe = Tabela<MDFeBO>().FirstOrDefault(m => m.Id == id);
            return mdfe == null ? null : JsonConvert.DeserializeObject<MDFeDTO>(JsonConvert.SerializeObject(mdfe));
        }
    }
}
