/*
 * Finds a budget by number and version and returns the domain object rather than a DTO, or null
 * when no budget has that pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using Domain.Gerenciais;

namespace DataAccess.Reader
{
    public class OrcamentoReader
    {
        public OrcamentoBO ConsultaOrcamentoPorNumeroEVersao(int numero, int versao)
        {
            return WorkingUnit.GetDb().Banco.Tabela<OrcamentoBO>().FirstOrDefault(o => o.Numero == numero && o.Versao == versao);
        }
    }
}
