/*
 * Lists the classifications of a culture that no load references. Reception ones are checked
 * against received loads and dispatch ones against Romaneio records. Both methods build the list
 * of used ids and hand it to Lista, which keeps classifications of the given culture and type
 * whose id is not in that list, ordered by date and then Id.
 */
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.entity;
using Domain.Graos;

namespace DataAccess.Reader
{
    public class ClassificacoesDeProdutosReader
    {
        /// <summary>As classificações de recepção da cultura que nenhuma carga recebida usa.</summary>
        public ClassificacoesDeProdutosDTO ListaClassificacoesSemVinculo(int idCultura)
        {
            var usadas = RomaneioDeEntradaReader.Romaneios.Where(r => r.IdClassificacaoDeProduto != null).Select(r => r.IdClassificacaoDeProduto.Value);
            // The used ids are materialized once here, so Lista does not re-run the query for each
            // classification.
            return Lista(idCultura, ClassificacaoDeProdutoBO.Recepcao, usadas.ToList());
        }

        /// <summary>As classificações de expedição da cultura que nenhum romaneio usa.</summary>
        public ClassificacoesDeProdutosDTO ListaClassificacoesDeExpedicaoSemVinculo(int idCultura)
        {
            var usadas = WorkingUnit.GetDb().Banco.Tabela<Romaneio>().Where(r => r.IdClassificacaoDeProduto != null).Select(r => r.IdClassificacaoDeProduto.Value);
            return Lista(idCultura, ClassificacaoDeProdutoBO.Expedicao, usadas.ToList());
        }

        private static ClassificacoesDeProdutosDTO Lista(int idCultura, string tipo, System.Collections.Generic.List<int> usadas)
        {
            // IdRomaneio is null in every result, since these classifications have no load.
            return new ClassificacoesDeProdutosDTO
            {
                Classificacoes = WorkingUnit.GetDb().Banco.Tabela<ClassificacaoDeProdutoBO>().Where(c => c.IdCultura == idCultura && c.Tipo == tipo && !usadas.Contains(c.Id))
                    .OrderBy(c => c.Data).ThenBy(c => c.Id).Select(c => ClassificacaoDeProdutoReader.ParaDTO(c, null)).ToList()
            };
        }
    }
}
