/*
 * Builds one AprovacaoBO per sale operation awaiting approval, without saving it. Each public
 * method takes its operation code from OperacaoAAprovarVO and the document id, company and
 * justification from its request, then passes them to Gera. Gera stamps the request time and
 * stores the whole request as JSON.
 */
using System;
using Constants.VO;
using DataTransfer.DTO;
using Newtonsoft.Json;

namespace Domain.Administracao
{
    /// <summary>Monta os pedidos de aprovação pendentes das vendas.</summary>
    public class AprovacaoBuilder
    {
        /// <summary>Alteração de vencimentos ou valores das duplicatas de uma nota de venda.</summary>
        public AprovacaoBO GeraAlteracaoDeDuplicatasDeNFDeVenda(int idEmpresa, int idUsuario, NotaFiscalDeSaidaDTO.AlteracaoDeDuplicatasDTO alteracao)
        {
            // The note's id becomes the approval's document id, and the change's justification
            // becomes its description.
            return Gera(OperacaoAAprovarVO.AlteracaoDeDuplicatasDeNFDeVenda.Codigo, alteracao.IdNota, idEmpresa, idUsuario, alteracao.Justificativa, alteracao);
        }

        /// <summary>Venda a um cliente inadimplente.</summary>
        public AprovacaoBO GeraSolicitacaoDeVendaAInadimplente(int idUsuario, VendaAInadimplenteDTO venda)
        {
            return Gera(OperacaoAAprovarVO.VendaAInadimplente.Codigo, venda.IdOrigem, venda.IdEmpresa, idUsuario, venda.Justificativa, venda);
        }

        /// <summary>
        /// Dados holds Newtonsoft.Json's serialization of the entire request object, so the stored
        /// text follows the DTO's shape. DataDaSolicitacao is local time taken from DateTime.Now.
        /// </summary>
        private static AprovacaoBO Gera(string operacao, int idDocumento, int idEmpresa, int idUsuario, string descricao, object dados)
        {
            return new AprovacaoBO
            {
                Operacao = operacao,
                IdDocumento = idDocumento,
                IdEmpresa = idEmpresa,
                IdUsuarioSolicitante = idUsuario,
                DataDaSolicitacao = DateTime.Now,
                Descricao = descricao,
                Dados = JsonConvert.SerializeObject(dados)
            };
        }
    }
}
