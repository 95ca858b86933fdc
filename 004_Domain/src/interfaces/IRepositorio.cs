using DataAccess.Repository;

namespace Domain.interfaces
{
    /// <summary>
    /// Unidade de trabalho que os objetos de negócio recebem de quem os carregou.
    /// </summary>
    public interface IRepositorio
    {
        void SubmitChanges();

        UsuarioRepository Usuarios { get; }
        ItemDeEstoqueRepository ItensDeEstoque { get; }
        UnidadeDeMedidaRepository UnidadesDeMedida { get; }

        AnoAgricolaRepository AnosAgricolas { get; }
        MovimentoDeEstoqueRepository MovimentosDeEstoque { get; }
        OrdemDeServicoRepository OrdensDeServicos { get; }
        LoteDeEstoqueRepository LotesDeEstoque { get; }
        SaldoDeEstoqueRepository SaldosDeEstoque { get; }
        ParametroDeSistemaRepository ParametrosDeSistema { get; }
        LancamentoContabilRepository LancamentosContabeis { get; }
        LavouraRepository Lavouras { get; }
        ColaboradorRepository Colaboradores { get; }
        OperacaoAgricolaRepository OperacoesAgricolas { get; }
    }
}
