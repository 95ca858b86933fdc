/*
 * Returns every integration origin entity sorted by name, straight from the table without mapping
 * to a DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Integracao;

namespace DataAccess.Reader
{
    public class OrigemDeIntegracaoReader
    {
        public List<OrigemDeIntegracaoBO> ListaOrigens()
        {
            return WorkingUnit.GetDb().Banco.Tabela<OrigemDeIntegracaoBO>().OrderBy(o => o.Nome).ToList();
        }
    }
}
