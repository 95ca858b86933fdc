/*
 * Reads every service order and nests the orders in memory by agricultural year, safra, farm and
 * agricultural operation, with one leaf per order. Each level is ordered by its key. Year, farm
 * and operation names come from NomesDeCadastros, while safra nodes use the safra text itself.
 */
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Estoques;

namespace DataAccess.Reader
{
    public class ArvoreDeOrdensDeServicosReader
    {
        /// <summary>Ano agrícola, safra, fazenda e operação, com as ordens de cada operação nas folhas.</summary>
        public ArvoreDeOrdensDeServicosDTO ConsultaArvore()
        {
            // Ordering by Id here is what orders the leaves, because GroupBy keeps the source
            // order within each group.
            var ordens = WorkingUnit.GetDb().Banco.Tabela<OrdemDeServicoBO>().OrderBy(o => o.Id).ToList();
            // The leaf for order 12 is named "OS 12 - " followed by its Situacao. Leaves are the
            // only nodes with IdOrdemDeServico set.
            return new ArvoreDeOrdensDeServicosDTO
            {
                Nos = ordens.GroupBy(o => o.IdAnoAgricola).OrderBy(a => a.Key).Select(ano => new ArvoreDeOrdensDeServicosDTO.No
                {
                    Nome = NomesDeCadastros.AnoAgricola(ano.Key),
                    Nos = ano.GroupBy(o => o.Safra).OrderBy(s => s.Key).Select(safra => new ArvoreDeOrdensDeServicosDTO.No
                    {
                        Nome = safra.Key,
                        Nos = safra.GroupBy(o => o.IdFazenda).OrderBy(f => f.Key).Select(fazenda => new ArvoreDeOrdensDeServicosDTO.No
                        {
                            Nome = NomesDeCadastros.Fazenda(fazenda.Key),
                            Nos = fazenda.GroupBy(o => o.IdOperacaoAgricola).OrderBy(p => p.Key).Select(operacao => new ArvoreDeOrdensDeServicosDTO.No
                            {
                                Nome = NomesDeCadastros.Operacao(operacao.Key),
                                Nos = operacao.Select(o => new ArvoreDeOrdensDeServicosDTO.No { Nome = "OS " + o.Id + " - " + o.Situacao, IdOrdemDeServico = o.Id }).ToList()
                            }).ToList()
                        }).ToList()
                    }).ToList()
                }).ToList()
            };
        }
    }
}
