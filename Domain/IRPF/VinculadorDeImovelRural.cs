/*
 * Assigns a set of IRPF entries to a rural property and logs the change under the session. Vincula
 * loads the property and requires it to exist and be enabled for entries, then loads the requested
 * entries and requires every requested id to be among them. Only after all checks pass does it set
 * the property on each entry and record the transaction, so a failed check changes nothing.
 */
using System;
using System.Linq;
using BusinessObjects.service;
using DataTransfer.Command;
using Domain.interfaces;

namespace Domain.IRPF
{
    /// <summary>Vincula lançamentos do IRPF a um imóvel rural habilitado para lançamentos.</summary>
    public class VinculadorDeImovelRural
    {
        private readonly IRepositorio repositorio;
        private readonly VinculacaoDeImovelRuralCommand command;
        private readonly string sessionId;

        public VinculadorDeImovelRural(IRepositorio repositorio, VinculacaoDeImovelRuralCommand command, string sessionId)
        {
            this.repositorio = repositorio;
            this.command = command;
            this.sessionId = sessionId;
        }

        public void Vincula()
        {
            var imovel = repositorio.ImoveisRurais.ConsultaImovel(command.IdImovelRural);
            if (imovel == null)
                throw new InvalidOperationException("Imóvel rural não encontrado!");
            if (!imovel.IsHabilitadoParaLancamentos)
                throw new InvalidOperationException(string.Format("O imóvel rural {0} não está habilitado para lançamentos!", imovel.Nome));
            var lancamentos = repositorio.LancamentosIRPF.Lista(command.IdsLancamentos);
            // Yields 0 when every requested id was returned; repeated ids pass as long as one
            // matching entry came back.
            var naoEncontrado = command.IdsLancamentos.FirstOrDefault(id => lancamentos.All(l => l.Id != id));
            if (naoEncontrado != 0)
                throw new InvalidOperationException(string.Format("Lançamento do IRPF {0} não encontrado!", naoEncontrado));
            // The loaded entry objects are changed in place.
            lancamentos.ForEach(l => l.IdImovelRural = imovel.Id);
            // The log records the ids as requested, together with the property's name.
            new TransacaoRealizadaService().Salva(sessionId, "LANÇAMENTOS IRPF", "VINCULAÇÃO A IMÓVEL RURAL", command.IdsLancamentos, imovel.Nome);
        }
    }
}
