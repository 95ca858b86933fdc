/*
 * Gives one entry point to every repository of the data layer, plus the save step that sits on top
 * of WorkingUnit. Each property builds a new repository and passes it this object. Repositorio has
 * no fields of its own: DatabaseName and SubmitChanges read WorkingUnit's thread-static state.
 * They therefore act on whatever database the calling thread opened with WorkingUnit.Init or
 * InitWithoutSession, giving null or throwing when none is open. Inside a transaction, saving is
 * left to WorkingUnit.CommitTransaction, so a caller can make several repository changes and save
 * them once.
 */
using System.Collections.Generic;
using DataAccess.Repository;
using Domain;
using Domain.interfaces;
using Domain.Nuntec;
using Domain.TortaRix;

namespace DataAccess.Context
{
    /// <summary>
    /// Repositórios do banco da unidade de trabalho; SubmitChanges grava quando não há transação aberta.
    /// </summary>
    public class Repositorio : IRepositorio
    {
        /// <summary>
        /// Every getter here runs a constructor on each read, so two reads give two different
        /// instances. For example, Usuarios.A() followed by Usuarios.B() uses two UsuarioRepository
        /// objects, and nothing one instance holds carries over to the next read. Keep a repository
        /// in a local when several calls must share one instance. None of these getters caches
        /// anything.
        /// </summary>
        public UsuarioRepository Usuarios => new UsuarioRepository(this);
        public PerfilRepository Perfis => new PerfilRepository(this);
        public ParametroDeSistemaRepository ParametrosDeSistema => new ParametroDeSistemaRepository(this);
        public TransacaoRealizadaRepository TransacoesRealizadas => new TransacaoRealizadaRepository(this);
        public ItemDeEstoqueRepository ItensDeEstoque => new ItemDeEstoqueRepository(this);
        public LoteDeEstoqueRepository LotesDeEstoque => new LoteDeEstoqueRepository(this);
        public UnidadeDeMedidaRepository UnidadesDeMedida => new UnidadeDeMedidaRepository(this);
        public BalancaRepository Balancas => new BalancaRepository(this);
        public EquivalenciaFornecedorRepository EquivalenciasFornecedores => new EquivalenciaFornecedorRepository(this);
        public ProcessoRepository Processos => new ProcessoRepository(this);
        public MovimentoDeEstoqueRepository MovimentosDeEstoque => new MovimentoDeEstoqueRepository(this);
        public FichaDeEstoqueRepository FichasDeEstoque => new FichaDeEstoqueRepository(this);
        public SaldoDeEstoqueRepository SaldosDeEstoque => new SaldoDeEstoqueRepository(this);
        public EventoRepository Eventos => new EventoRepository(this);
        public LancamentoContabilRepository LancamentosContabeis => new LancamentoContabilRepository(this);
        public AnoAgricolaRepository AnosAgricolas => new AnoAgricolaRepository(this);
        public RequisicaoDeMaterialRepository RequisicoesDeMateriais => new RequisicaoDeMaterialRepository(this);
        public OrdemDeServicoRepository OrdensDeServicos => new OrdemDeServicoRepository(this);
        public TransferenciaDeEstoqueRepository TransferenciasDeEstoque => new TransferenciaDeEstoqueRepository(this);
        public BeneficiamentoRepository Beneficiamentos => new BeneficiamentoRepository(this);
        public FabricacaoRepository Fabricacoes => new FabricacaoRepository(this);
        public ItemDeImobilizadoRepository ItensDoImobilizado => new ItemDeImobilizadoRepository(this);
        public ManutencaoDeAtivoFixoRepository ManutencoesDeAtivoFixo => new ManutencaoDeAtivoFixoRepository(this);
        public ManutencaoAgendadaRepository ManutencoesAgendadas => new ManutencaoAgendadaRepository(this);
        public MovimentoDeImobilizadoRepository MovimentosDeImobilizado => new MovimentoDeImobilizadoRepository(this);
        public EmpresaRepository Empresas => new EmpresaRepository(this);
        public InscricaoEstadualRepository InscricoesEstaduais => new InscricaoEstadualRepository(this);
        public ClienteFornecedorRepository ClientesFornecedores => new ClienteFornecedorRepository(this);
        public UnidadeDeNegocioRepository UnidadesDeNegocio => new UnidadeDeNegocioRepository(this);
        public MoedaRepository Moedas => new MoedaRepository(this);
        public CentroDeCustoRepository CentrosDeCustos => new CentroDeCustoRepository(this);
        public ContaContabilRepository ContasContabeis => new ContaContabilRepository(this);
        public CulturaRepository Culturas => new CulturaRepository(this);
        public MapaDeCotacoesRepository MapasDeCotacoes => new MapaDeCotacoesRepository(this);
        public OrdemDeCompraRepository OrdensDeCompras => new OrdemDeCompraRepository(this);
        public RequisicaoDeCompraRepository RequisicoesDeCompras => new RequisicaoDeCompraRepository(this);
        public NotaFiscalDeCompraRepository NotasFiscaisDeCompra => new NotaFiscalDeCompraRepository(this);
        public EntregaDeCompraRepository EntregasDeCompras => new EntregaDeCompraRepository(this);
        public MedicaoDeServicoRepository MedicoesDeServicos => new MedicaoDeServicoRepository(this);
        public UnidadeDaFederacaoRepository UnidadesDaFederacao => new UnidadeDaFederacaoRepository(this);
        public NotaDeDebitoRepository NotasDeDebito => new NotaDeDebitoRepository(this);
        public IntegracaoDeNotaFiscalDeFornecedorRepository IntegracoesDeNotasFiscaisDeFornecedores => new IntegracaoDeNotaFiscalDeFornecedorRepository(this);
        public PesagemRepository Pesagens => new PesagemRepository(this);
        public ContaAPagarRepository ContasAPagar => new ContaAPagarRepository(this);
        /// <summary>
        /// This is the only repository built without this object, so nothing from this Repositorio
        /// is passed to it.
        /// </summary>
        public TokenDeAutenticacaoRepository TokensDeAutenticacao => new TokenDeAutenticacaoRepository();
        public AbastecimentoDeCombustivelRepository AbastecimentosDeCombustiveis => new AbastecimentoDeCombustivelRepository(this);
        /// <summary>
        /// One generic repository class serves both parameter types. Each type argument gives a
        /// separate closed type, so the TortaRix and Nuntec properties never share an instance and
        /// each is typed to its own BO.
        /// </summary>
        public ParametrosDeIntegracaoRepository<ParametrosDeIntegracaoTortaRixBO> ParametrosDeIntegracaoTortaRix => new ParametrosDeIntegracaoRepository<ParametrosDeIntegracaoTortaRixBO>(this);
        public ParametrosDeIntegracaoRepository<ParametrosDeIntegracaoNuntecBO> ParametrosDeIntegracaoNuntec => new ParametrosDeIntegracaoRepository<ParametrosDeIntegracaoNuntecBO>(this);
        /// <summary>
        /// Same pattern as the parameter repositories: EventoDeIntegracaoRepository is closed over
        /// each integration's event BO, with one new instance per read.
        /// </summary>
        public EventoDeIntegracaoRepository<EventoTortaRixBO> EventosTortaRix => new EventoDeIntegracaoRepository<EventoTortaRixBO>(this);
        public EventoDeIntegracaoRepository<EventoNuntecBO> EventosNuntec => new EventoDeIntegracaoRepository<EventoNuntecBO>(this);
        public AdiantamentoAFornecedorRepository AdiantamentosAFornecedores => new AdiantamentoAFornecedorRepository(this);
        public ContaDeAdiantamentoRepository ContasDeAdiantamento => new ContaDeAdiantamentoRepository(this);
        public LancamentoIRPFRepository LancamentosIRPF => new LancamentoIRPFRepository(this);
        public ContaIRPFRepository ContasIRPF => new ContaIRPFRepository(this);
        public ImovelRuralRepository ImoveisRurais => new ImovelRuralRepository(this);
        public ExportacaoEFDRepository ExportacoesEFD => new ExportacaoEFDRepository(this);
        public TabelaDeClassificacaoDeGraosRepository TabelasDeClassificacaoDeGraos => new TabelaDeClassificacaoDeGraosRepository(this);
        public CustoEstimadoDeProdutoAgricolaRepository CustosEstimadosDeProdutosAgricolas => new CustoEstimadoDeProdutoAgricolaRepository(this);
        public RomaneioDeEntradaRepository RomaneiosDeEntrada => new RomaneioDeEntradaRepository(this);
        public RomaneioRepository Romaneios => new RomaneioRepository(this);
        public CustoDeArmazenagemRepository CustosDeArmazenagem => new CustoDeArmazenagemRepository(this);
        public ClassificacaoDeProdutoRepository ClassificacoesDeProdutos => new ClassificacaoDeProdutoRepository(this);
        public PackingHouseRepository PackingHouses => new PackingHouseRepository(this);
        public EmbaladeiraRepository Embaladeiras => new EmbaladeiraRepository(this);
        public PalletDaProducaoPackingRepository PalletDaProducaoPacking => new PalletDaProducaoPackingRepository(this);
        public OrdemDeProducaoPackingRepository OrdemDeProducaoPacking => new OrdemDeProducaoPackingRepository(this);
        public EntradaDeMateriaPrimaPackingRepository EntradaDeMateriaPrimaPacking => new EntradaDeMateriaPrimaPackingRepository(this);
        public FichaTecnicaPackingRepository FichasTecnicasPacking => new FichaTecnicaPackingRepository(this);
        public ExpedicaoPackingRepository ExpedicaoPacking => new ExpedicaoPackingRepository(this);
        public ConfirmacaoDeEntregaPackingRepository ConfirmacaoDeEntregaPacking => new ConfirmacaoDeEntregaPackingRepository(this);
        public DescarteDeMateriaPrimaPackingRepository DescarteDeMateriaPrimaPacking => new DescarteDeMateriaPrimaPackingRepository(this);
        public LocalDeArmazenagemRepository LocaisDeArmazenagem => new LocalDeArmazenagemRepository(this);
        public LavouraRepository Lavouras => new LavouraRepository(this);
        public ColaboradorRepository Colaboradores => new ColaboradorRepository(this);
        public OperacaoAgricolaRepository OperacoesAgricolas => new OperacaoAgricolaRepository(this);
        public ApontamentoDeMaoDeObraRepository ApontamentosDeMaoDeObra => new ApontamentoDeMaoDeObraRepository(this);
        public FichaDeAplicacaoDeInsumosRepository FichasDeAplicacaoDeInsumos => new FichaDeAplicacaoDeInsumosRepository(this);

        public NotaFiscalDeSaidaRepository NotasFiscaisDeSaida => new NotaFiscalDeSaidaRepository(this);
        public NaturezaDeOperacaoRepository NaturezasDeOperacoes => new NaturezaDeOperacaoRepository(this);
        public AprovacaoRepository Aprovacoes => new AprovacaoRepository(this);
        public ContaAReceberRepository ContasAReceber => new ContaAReceberRepository(this);
        public ContabilistaRepository Contabilistas => new ContabilistaRepository(this);
        public MDFeRepository MDFes => new MDFeRepository(this);
        public CTeRepository CTes => new CTeRepository(this);
        public SituacaoTributariaRepository SituacoesTributarias => new SituacaoTributariaRepository(this);
        public ClasseTributariaRepository ClassesTributarias => new ClasseTributariaRepository(this);

        /// <summary>
        /// This is null when the calling thread has no open context, because
        /// WorkingUnit.DatabaseName applies a null-conditional to it. Otherwise it is the open
        /// connection's database name, not a value kept in this object.
        /// </summary>
        public string DatabaseName => WorkingUnit.DatabaseName;

        /// <summary>
        /// Saves only when the thread has no open transaction. Inside one, changes stay pending
        /// until WorkingUnit.CommitTransaction saves them, or until RollbackTransaction or
        /// FinalizeWork restores the snapshot. Outside a transaction a database must be open, since
        /// GetDb throws InvalidOperationException otherwise.
        /// </summary>
        public void SubmitChanges()
        {
            if (!WorkingUnit.IsTransacaoAberta)
                WorkingUnit.GetDb().Banco.Salva();
        }

        /// <summary>
        /// Sets this object as the Repositorio of every item, in one pass over the sequence. An
        /// empty sequence does nothing, and a null sequence or a null item throws
        /// NullReferenceException. If objetos is a lazy query that creates new objects on each
        /// enumeration, only the objects made during this pass get linked, and a later enumeration
        /// yields unlinked ones.
        /// </summary>
        public void Associa<T>(IEnumerable<T> objetos) where T : BasicBO
        {
            foreach (var objeto in objetos)
                objeto.Repositorio = this;
        }
    }
}
