/*
 * Declares the contract for a unit of work with one repository per business area, from users and
 * stock through purchasing, grain handling, accounting, IRPF and outgoing fiscal documents, plus a
 * way to persist pending changes. Every repository is typed as a concrete class from
 * DataAccess.Repository, so implementers and callers depend on those classes and not on further
 * interfaces. Callers read or change data through the properties and then call SubmitChanges to
 * commit.
 */
using System.Collections.Generic;
using DataAccess.Repository;

namespace Domain.interfaces
{
    /// <summary>
    /// Unidade de trabalho que os objetos de negócio recebem de quem os carregou.
    /// </summary>
    public interface IRepositorio
    {
        /// <summary>
        /// This is the single commit point shared by every repository exposed below. Callers make
        /// their changes first and call it at the end, as BancoDeTeste does with its Repositorio
        /// after saving the user.
        /// </summary>
        void SubmitChanges();

        UsuarioRepository Usuarios { get; }
        ItemDeEstoqueRepository ItensDeEstoque { get; }
        UnidadeDeMedidaRepository UnidadesDeMedida { get; }

        AnoAgricolaRepository AnosAgricolas { get; }
        MovimentoDeEstoqueRepository MovimentosDeEstoque { get; }
        OrdemDeServicoRepository OrdensDeServicos { get; }
        LoteDeEstoqueRepository LotesDeEstoque { get; }
        SaldoDeEstoqueRepository SaldosDeEstoque { get; }
        ItemDeImobilizadoRepository ItensDoImobilizado { get; }

        EmpresaRepository Empresas { get; }
        InscricaoEstadualRepository InscricoesEstaduais { get; }
        ClienteFornecedorRepository ClientesFornecedores { get; }
        UnidadeDeNegocioRepository UnidadesDeNegocio { get; }
        MoedaRepository Moedas { get; }
        CentroDeCustoRepository CentrosDeCustos { get; }
        ContaContabilRepository ContasContabeis { get; }
        CulturaRepository Culturas { get; }
        MapaDeCotacoesRepository MapasDeCotacoes { get; }
        OrdemDeCompraRepository OrdensDeCompras { get; }
        RequisicaoDeCompraRepository RequisicoesDeCompras { get; }
        NotaFiscalDeCompraRepository NotasFiscaisDeCompra { get; }
        EntregaDeCompraRepository EntregasDeCompras { get; }
        MedicaoDeServicoRepository MedicoesDeServicos { get; }
        EquivalenciaFornecedorRepository EquivalenciasFornecedores { get; }
        UnidadeDaFederacaoRepository UnidadesDaFederacao { get; }
        NotaDeDebitoRepository NotasDeDebito { get; }
        IntegracaoDeNotaFiscalDeFornecedorRepository IntegracoesDeNotasFiscaisDeFornecedores { get; }
        PesagemRepository Pesagens { get; }
        LocalDeArmazenagemRepository LocaisDeArmazenagem { get; }
        ClassificacaoDeProdutoRepository ClassificacoesDeProdutos { get; }
        ContaAPagarRepository ContasAPagar { get; }

        /// <summary>
        /// Generic over any BasicBO subtype, so one call takes a whole sequence of business objects
        /// of a single type, from any list or query.
        /// </summary>
        void Associa<T>(IEnumerable<T> objetos) where T : BasicBO;
        ParametroDeSistemaRepository ParametrosDeSistema { get; }
        LancamentoIRPFRepository LancamentosIRPF { get; }
        ContaIRPFRepository ContasIRPF { get; }
        ImovelRuralRepository ImoveisRurais { get; }
        TabelaDeClassificacaoDeGraosRepository TabelasDeClassificacaoDeGraos { get; }
        CustoEstimadoDeProdutoAgricolaRepository CustosEstimadosDeProdutosAgricolas { get; }
        LancamentoContabilRepository LancamentosContabeis { get; }
        PackingHouseRepository PackingHouses { get; }
        FichaTecnicaPackingRepository FichasTecnicasPacking { get; }
        LavouraRepository Lavouras { get; }
        ColaboradorRepository Colaboradores { get; }
        OperacaoAgricolaRepository OperacoesAgricolas { get; }
        NotaFiscalDeSaidaRepository NotasFiscaisDeSaida { get; }
        NaturezaDeOperacaoRepository NaturezasDeOperacoes { get; }
        ContaAReceberRepository ContasAReceber { get; }
        MDFeRepository MDFes { get; }
        CTeRepository CTes { get; }
        SituacaoTributariaRepository SituacoesTributarias { get; }
        ClasseTributariaRepository ClassesTributarias { get; }
        /// <summary>
        /// Name of the database this unit of work is bound to, as a plain string.
        /// </summary>
        string DatabaseName { get; }
    }
}
