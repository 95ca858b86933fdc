using System;
using System.Collections.Generic;

namespace Domain.Administracao
{
    /// <summary>
    /// Processo de aprovação de um cadastro (Origem, IdOrigem): a operação pedida, a situação
    /// (SituacoesDeProcessos), os dados de antes e os eventos, cada um com os dados propostos ou um
    /// comentário. É gravado inteiro, com os seus eventos.
    /// </summary>
    public class ProcessoBO : BasicBO
    {
        public string Origem { get; set; }

        /// <summary>Id do cadastro; nulo num processo de inclusão ainda não aprovado.</summary>
        public int? IdOrigem { get; set; }

        public string Operacao { get; set; }
        public string Situacao { get; set; }

        /// <summary>JSON do cadastro antes do processo; nulo numa inclusão.</summary>
        public string DadosOriginais { get; set; }

        public List<EventoBO> Eventos { get; set; } = new List<EventoBO>();

        public void AdicionaEvento(EventoBO evento)
        {
            evento.IdProcesso = Id;
            Eventos.Add(evento);
        }

        public class EventoBO : BasicBO
        {
            public int IdProcesso { get; set; }

            /// <summary>JSON dos dados propostos para o cadastro; nulo num evento sem dados.</summary>
            public string Dados { get; set; }

            public DateTime DataEHora { get; set; }
            public int IdUsuario { get; set; }
            public string Comentarios { get; set; }
        }
    }
}
