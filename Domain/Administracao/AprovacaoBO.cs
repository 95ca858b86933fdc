using System;

namespace Domain.Administracao
{
    /// <summary>Pedido de aprovação de uma operação sobre um documento; fica "Pendente" até ser aprovado ou recusado.</summary>
    public class AprovacaoBO : BasicBO
    {
        public const string Pendente = "Pendente";

        /// <summary>Um dos códigos de OperacaoAAprovarVO.</summary>
        public string Operacao { get; set; }
        public int IdDocumento { get; set; }
        public int IdEmpresa { get; set; }
        public int IdUsuarioSolicitante { get; set; }
        public DateTime DataDaSolicitacao { get; set; }
        public string Situacao { get; set; } = Pendente;
        public string Descricao { get; set; }
        /// <summary>O que se pede, em JSON.</summary>
        public string Dados { get; set; }
    }
}
