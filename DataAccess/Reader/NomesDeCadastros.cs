/*
 * Static helpers that turn a register Id into its name for farms, agricultural operations, fields,
 * stock items, workers and agricultural years. Each call looks the Id up in the table anew. The
 * result is an empty string, never null, when the record is missing or its name is null, so
 * callers can put it straight into text. The service-order readers use these helpers for their
 * farm, operation, field and input names.
 */
using System.Linq;
using DataAccess.Context;
using Domain.ContabilidadeGerencial;
using Domain.ControleAgricola;
using Domain.Estoques;

namespace DataAccess.Reader
{
    /// <summary>Os nomes dos cadastros que os relatórios agrícolas mostram; vazio quando o registro não existe.</summary>
    public static class NomesDeCadastros
    {
        public static string Fazenda(int id)
        {
            return WorkingUnit.GetDb().Banco.Tabela<FazendaBO>().FirstOrDefault(f => f.Id == id)?.Nome ?? "";
        }

        public static string Operacao(int id)
        {
            return WorkingUnit.GetDb().Banco.Tabela<OperacaoAgricolaBO>().FirstOrDefault(o => o.Id == id)?.Nome ?? "";
        }

        public static string Lavoura(int id)
        {
            return WorkingUnit.GetDb().Banco.Tabela<LavouraBO>().FirstOrDefault(l => l.Id == id)?.Nome ?? "";
        }

        public static string Item(int id)
        {
            return WorkingUnit.GetDb().Banco.Tabela<ItemDeEstoqueBO>().FirstOrDefault(i => i.Id == id)?.Nome ?? "";
        }

        public static string Colaborador(int id)
        {
            return WorkingUnit.GetDb().Banco.Tabela<ColaboradorBO>().FirstOrDefault(c => c.Id == id)?.Nome ?? "";
        }

        public static string AnoAgricola(int id)
        {
            return WorkingUnit.GetDb().Banco.Tabela<AnoAgricolaBO>().FirstOrDefault(a => a.Id == id)?.Nome ?? "";
        }
    }
}
