using System.Collections.Generic;
using System.Linq;
using Domain.ContabilidadeGerencial;
using Domain.interfaces;

namespace Domain.IRPF
{
    /// <summary>
    /// Mantém os lançamentos do IRPF espelhando os lançamentos contábeis.
    /// </summary>
    public class LancamentoIRPFService
    {
        private readonly IRepositorio repositorio;

        public LancamentoIRPFService(IRepositorio repositorio)
        {
            this.repositorio = repositorio;
        }

        /// <summary>
        /// Com o IRPF ativado, refaz os lançamentos do IRPF de cada lançamento contábil posterior ao
        /// encerramento do IRPF: um por partida numa conta contábil ligada a uma conta do IRPF, no imóvel
        /// rural da partida ou, sem ele, no já vinculado à partida da mesma conta.
        /// </summary>
        public void AtualizaLancamentoIRPF(IEnumerable<LancamentoContabilBO> lancamentos)
        {
            var parametros = repositorio.ParametrosDeSistema;
            if (!parametros.IsIrpfAtivado)
                return;
            var contas = repositorio.ContasIRPF.ListaContas();
            foreach (var lancamento in lancamentos.Where(l => l != null && l.DataReferencia > parametros.DataDeEncerramentoIrpf))
            {
                var anteriores = repositorio.LancamentosIRPF.ListaDaOrigem(lancamento.Id);
                repositorio.LancamentosIRPF.ExcluiLancamentoDaOrigem(lancamento.Id);
                foreach (var partida in lancamento.Partidas)
                {
                    var conta = contas.FirstOrDefault(c => c.IdsContasContabeis.Contains(partida.IdContaContabil));
                    if (conta == null)
                        continue;
                    repositorio.LancamentosIRPF.Salva(new LancamentoIRPFBO
                    {
                        IdLancamentoContabil = lancamento.Id,
                        Origem = lancamento.Origem,
                        IdOrigem = lancamento.IdOrigem,
                        DataReferencia = lancamento.DataReferencia.Value,
                        Historico = lancamento.Historico,
                        IdContaIRPF = conta.Id,
                        IdContaContabil = partida.IdContaContabil,
                        IdImovelRural = partida.IdImovelRural ?? anteriores.FirstOrDefault(a => a.IdContaContabil == partida.IdContaContabil)?.IdImovelRural,
                        ValorEntrada = partida.ValorCredito,
                        ValorSaida = partida.ValorDebito
                    });
                }
            }
            repositorio.SubmitChanges();
        }

        /// <summary>O mesmo para um lançamento; nada quando ele é nulo.</summary>
        public void Contabiliza(LancamentoContabilBO lancamento)
        {
            AtualizaLancamentoIRPF(new[] { lancamento });
        }
    }
}
