/*
 * Returns a supplier's equivalence entries, mapping a class and value to an equivalent id, sorted
 * by class and then value.
 */
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Estoques;

namespace DataAccess.Reader
{
    public class EquivalenciasFornecedorReader
    {
        public EquivalenciasFornecedorDTO ListaEquivalencias(int idFornecedor)
        {
            // IdFornecedor comes from the argument, so a supplier with no entries still yields a
            // DTO with an empty Itens list rather than null.
            return new EquivalenciasFornecedorDTO
            {
                IdFornecedor = idFornecedor,
                Itens = WorkingUnit.GetDb().Banco.Tabela<EquivalenciaFornecedorBO>()
                    .Where(e => e.IdFornecedor == idFornecedor)
                    .OrderBy(e => e.Classe).ThenBy(e => e.Valor)
                    .Select(e => new EquivalenciasFornecedorDTO.Item { Id = e.Id, IdFornecedor = e.IdFornecedor, Classe = e.Classe, Valor = e.Valor, IdEquivalente = e.IdEquivalente })
                    .ToList()
            };
        }
    }
}
