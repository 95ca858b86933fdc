/*
 * Reads IRPF entries into DTOs. Each filter field restricts the result only when it is set. The
 * account code and name and the rural property name come from lookup dictionaries. Results are
 * sorted by reference date and then by Id, so entries that share a date keep a stable order.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.IRPF;

namespace DataAccess.Reader
{
    public class LancamentoIRPFReader
    {
        /// <summary>Os lançamentos do IRPF do filtro, por data; um filtro nulo lista todos.</summary>
        public List<LancamentoIRPFDTO> ListaLancamentos(FiltroDeLancamentosIRPFDTO filtro)
        {
            filtro = filtro ?? new FiltroDeLancamentosIRPFDTO();
            var banco = WorkingUnit.GetDb().Banco;
            // Accounts and properties are loaded once into dictionaries keyed by Id, so each entry
            // costs a hash lookup rather than a table scan. ToDictionary throws if an Id appears
            // twice.
            var contas = banco.Tabela<ContaIRPFBO>().ToDictionary(c => c.Id);
            var imoveis = banco.Tabela<ImovelRuralBO>().ToDictionary(i => i.Id);
            return banco.Tabela<LancamentoIRPFBO>()
                .Where(l => filtro.DataInicial == null || l.DataReferencia.Date >= filtro.DataInicial.Value.Date)
                .Where(l => filtro.DataFinal == null || l.DataReferencia.Date <= filtro.DataFinal.Value.Date)
                .Where(l => filtro.IdContaIRPF == null || l.IdContaIRPF == filtro.IdContaIRPF)
                .Where(l => filtro.IdImovelRural == null || l.IdImovelRural == filtro.IdImovelRural)
                .OrderBy(l => l.DataReferencia).ThenBy(l => l.Id)
                .Select(l => new LancamentoIRPFDTO
                {
                    Id = l.Id,
                    IdLancamentoContabil = l.IdLancamentoContabil,
                    Origem = l.Origem,
                    IdOrigem = l.IdOrigem,
                    DataReferencia = l.DataReferencia,
                    Historico = l.Historico,
                    IdContaIRPF = l.IdContaIRPF,
                    CodigoDaConta = contas.TryGetValue(l.IdContaIRPF, out var conta) ? conta.Codigo : null,
                    NomeDaConta = conta?.Nome,
                    IdImovelRural = l.IdImovelRural,
                    NomeDoImovelRural = l.IdImovelRural != null && imoveis.TryGetValue(l.IdImovelRural.Value, out var imovel) ? imovel.Nome : null,
                    ValorEntrada = l.ValorEntrada,
                    ValorSaida = l.ValorSaida
                })
                .ToList();
        }
    }
}
