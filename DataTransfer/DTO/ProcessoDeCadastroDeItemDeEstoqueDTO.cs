using System;
using System.Collections.Generic;

namespace DataTransfer.DTO
{
    /// <summary>
    /// Processo de cadastro de um item de estoque: na lista, o resumo; na consulta, também os dados
    /// originais e os eventos.
    /// </summary>
    public class ProcessoDeCadastroDeItemDeEstoqueDTO
    {
        public int Id { get; set; }

        /// <summary>Id do item; nulo numa inclusão ainda não aprovada.</summary>
        public int? IdItemDeEstoque { get; set; }

        /// <summary>Nome do item na última proposta (ou no cadastro).</summary>
        public string NomeDoItem { get; set; }

        public string Operacao { get; set; }
        public string Situacao { get; set; }

        /// <summary>Abertura do processo e quem o abriu (o primeiro evento).</summary>
        public DateTime DataEHora { get; set; }
        public string NomeDoUsuario { get; set; }

        public ItemDeEstoqueDTO DadosOriginais { get; set; }
        public List<EventoDTO> Eventos { get; set; }

        public class EventoDTO
        {
            public int Id { get; set; }
            public DateTime DataEHora { get; set; }
            public int IdUsuario { get; set; }
            public string NomeDoUsuario { get; set; }
            public string Comentarios { get; set; }
            public ItemDeEstoqueDTO Dados { get; set; }
        }
    }
}
