/*
 * Reads one product classification, finds the first load that uses it, and maps both through
 * ParaDTO, which ClassificacoesDeProdutosReader also uses.
 */
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.entity;
using Domain.Graos;

namespace DataAccess.Reader
{
    public class ClassificacaoDeProdutoReader
    {
        /// <summary>A classificação, com a carga que a usa; null quando não existe.</summary>
        public ClassificacaoDeProdutoDTO Consulta(int id)
        {
            var banco = WorkingUnit.GetDb().Banco;
            var classificacao = banco.Tabela<ClassificacaoDeProdutoBO>().FirstOrDefault(c => c.Id == id);
            if (classificacao == null)
                return null;
            // Dispatch classifications are searched among Romaneio records, and every other type
            // among the received loads. When no load is linked, IdRomaneio is null.
            var idRomaneio = classificacao.Tipo == ClassificacaoDeProdutoBO.Expedicao
                ? banco.Tabela<Romaneio>().FirstOrDefault(r => r.IdClassificacaoDeProduto == id)?.Id
                : RomaneioDeEntradaReader.Romaneios.FirstOrDefault(r => r.IdClassificacaoDeProduto == id)?.Id;
            return ParaDTO(classificacao, idRomaneio);
        }

        /// <summary>
        /// idRomaneio is passed in rather than looked up, so list callers can pass null.
        /// </summary>
        internal static ClassificacaoDeProdutoDTO ParaDTO(ClassificacaoDeProdutoBO c, int? idRomaneio)
        {
            return new ClassificacaoDeProdutoDTO
            {
                Id = c.Id, IdCultura = c.IdCultura, Tipo = c.Tipo, Data = c.Data, NumeroDaAmostra = c.NumeroDaAmostra, Placa = c.Placa,
                Umidade = c.Umidade, Impureza = c.Impureza, Avariados = c.Avariados, IdRomaneio = idRomaneio
            };
        }
    }
}
