/*
 * Wraps a list of ClassificacaoDeProdutoDTO items that starts empty rather than null.
 */
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    public class ClassificacoesDeProdutosDTO
    {
        public List<ClassificacaoDeProdutoDTO> Classificacoes { get; set; } = new List<ClassificacaoDeProdutoDTO>();
    }
}
