/*
 * Checks a reference date against closed agricultural years by calling ValidaAnoAgricola on a
 * temporary LancamentoContabilBO that carries only the repository and that date.
 */
using System;
using Domain.interfaces;

namespace Domain.ContabilidadeGerencial
{
    /// <summary>Recusa lançar ou alterar lançamentos numa data de ano agrícola encerrado.</summary>
    public class LancamentoContabilValidator
    {
        private readonly IRepositorio repositorio;

        public LancamentoContabilValidator(IRepositorio repositorio)
        {
            this.repositorio = repositorio;
        }

        public void Valida(DateTime dataReferencia)
        {
            new LancamentoContabilBO { Repositorio = repositorio, DataReferencia = dataReferencia }.ValidaAnoAgricola();
        }
    }
}
