/*
 * Builds the shared fixture for grain-service tests. Each instance gets its own test database and
 * seeds reference rows straight into its tables. Helpers create classification tables through the
 * service, build load and shipment objects with defaults, and read back movements, rows and stock
 * balances. Every read goes through banco.Le, so each helper call opens and closes its own unit of
 * work in the test session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Context;
using DataTransfer.DTO;
using Domain.Administracao;
using Domain.ContabilidadeGerencial;
using Domain.entity;
using Domain.Estoques;
using Domain.Graos;
using Domain.IRPF;
using VeldeVik.services;

namespace Tests
{
    /// <summary>
    /// Banco de teste do serviço de grãos: silo (1) e porto (2), soja (1, deduz descontos) e milho (2),
    /// ano agrícola 1, custo estimado da soja no VERÃO a 1,20/kg, contas da produção (20), das
    /// despesas com fretes (30, ligada ao IRPF) e dos fretes a pagar (31).
    /// </summary>
    public class CenarioDeGraos : IDisposable
    {
        /// <summary>
        /// Default date for loads and shipments. It lies inside the agricultural year seeded as id
        /// 1, so helpers that rely on it stay within that year.
        /// </summary>
        public static readonly DateTime Dia = new DateTime(2026, 2, 10);

        /// <summary>
        /// Field initializers run before the constructor body, so the database and session already
        /// exist when the seeding calls banco.Le.
        /// </summary>
        protected readonly BancoDeTeste banco = new BancoDeTeste();
        protected readonly GraosService servico = new GraosService();

        public CenarioDeGraos()
        {
            banco.Le(r =>
            {
                // Rows go into the tables directly with fixed ids, so tests can refer to them by
                // number; r is used only to submit them.
                var db = WorkingUnit.GetDb().Banco;
                db.Tabela<LocalDeArmazenagemBO>().AddRange(new[] { new LocalDeArmazenagemBO { Id = 1, Nome = "SILO" }, new LocalDeArmazenagemBO { Id = 2, Nome = "PORTO" } });
                db.Tabela<CulturaBO>().Add(new CulturaBO { Id = 1, Nome = "SOJA" });
                db.Tabela<AnoAgricolaBO>().Add(new AnoAgricolaBO { Id = 1, Nome = "2025/2026", DataInicial = new DateTime(2025, 7, 1), DataFinal = new DateTime(2026, 6, 30) });
                // Both items point to accounting account 10. Only SOJA has DeduzirDescontos set,
                // which gives the tests one crop of each kind.
                db.Tabela<ItemDeEstoqueBO>().AddRange(new[]
                {
                    new ItemDeEstoqueBO { Id = 1, Nome = "SOJA", IdTipo = 1, IdContaContabil = 10, IsProdutoAgricola = true, DeduzirDescontos = true },
                    new ItemDeEstoqueBO { Id = 2, Nome = "MILHO", IdTipo = 1, IdContaContabil = 10, IsProdutoAgricola = true }
                });
                // Only SOJA, year 1, VERÃO gets an estimated cost row; MILHO has none.
                db.Tabela<CustoEstimadoDeProdutoAgricolaBO>().Add(new CustoEstimadoDeProdutoAgricolaBO { Id = 1, IdItemDeEstoque = 1, IdAnoAgricola = 1, Safra = "VERÃO", CustoUnitario = 1.2m });
                db.Tabela<ParametroDeSistemaBO>().AddRange(new[]
                {
                    new ParametroDeSistemaBO { Id = 1, Nome = "ID_CONTA_CONTABIL_PRODUCAO_AGRICOLA", Valor = "20" },
                    new ParametroDeSistemaBO { Id = 2, Nome = "ID_CONTA_CONTABIL_DESPESAS_COM_FRETES", Valor = "30" },
                    new ParametroDeSistemaBO { Id = 3, Nome = "ID_CONTA_CONTABIL_FRETES_A_PAGAR", Valor = "31" },
                    new ParametroDeSistemaBO { Id = 4, Nome = "IRPF_ATIVADO", Valor = "S" }
                });
                // Links IRPF account 2.01 to accounting account 30, the account set for freight
                // expenses above.
                db.Tabela<ContaIRPFBO>().Add(new ContaIRPFBO { Id = 1, Codigo = "2.01", Nome = "FRETES", IdsContasContabeis = { 30 } });
                r.SubmitChanges();
                // Le needs a result type, so the seeding returns a dummy 0. SubmitChanges must run
                // before this, while the unit of work is still open.
                return 0;
            });
        }

        public void Dispose()
        {
            banco.Dispose();
        }

        protected string Sessao
        {
            get { return banco.Sessao.SessionId; }
        }

        /// <summary>Tabela de classificação: umidade até 14% sem desconto, de 14,01 a 18% 4,5%; impureza até 1% sem desconto, de 1,01 a 3% 1,5%.</summary>
        protected int Tabela()
        {
            // Saves the table through the service, not straight into its table, and returns the Id
            // the service assigns.
            return servico.SalvaTabelaDeClassificacao(Sessao, new TabelaDeClassificacaoDeGraosDTO
            {
                Nome = "SOJA PADRÃO",
                Faixas =
                {
                    Faixa("UMIDADE", 0, 14, 0), Faixa("UMIDADE", 14.01m, 18, 4.5m),
                    Faixa("IMPUREZA", 0, 1, 0), Faixa("IMPUREZA", 1.01m, 3, 1.5m)
                }
            }).Id;
        }

        protected static TabelaDeClassificacaoDeGraosDTO.FaixaDTO Faixa(string caracteristica, decimal inicio, decimal fim, decimal percentual)
        {
            return new TabelaDeClassificacaoDeGraosDTO.FaixaDTO { Caracteristica = caracteristica, ValorInicial = inicio, ValorFinal = fim, PercentualDeDesconto = percentual };
        }

        /// <summary>
        /// Only the ticket, table and weights are required. The rest default to a SOJA load (item
        /// 1) from the field into the silo (local 1), with no freight, dated Dia.
        /// </summary>
        protected static RomaneioDeEntradaDTO Carga(string ticket, int? idTabela, decimal bruto, decimal tara, decimal umidade, decimal impureza,
            string origem = "LAVOURA", int idLocal = 1, int idItem = 1, decimal frete = 0, DateTime? data = null)
        {
            // Year 1, VERÃO and culture 1 are fixed to match the seeded year and the estimated
            // cost row.
            return new RomaneioDeEntradaDTO
            {
                NumeroDoTicket = ticket, Data = data ?? Dia, IdAnoAgricola = 1, Safra = "VERÃO", IdCultura = 1, IdItemDeEstoque = idItem, IdLocalDeArmazenagem = idLocal,
                TipoDeOrigem = origem, Placa = "ABC1D23", NomeDoMotorista = "JOÃO", PesoBruto = bruto, Tara = tara, Umidade = umidade, Impureza = impureza,
                IdTabelaDeClassificacao = idTabela, ValorLiquidoFrete = frete
            };
        }

        /// <summary>Romaneio de soja do silo (ou da lavoura, sem origem) para o porto.</summary>
        protected static Romaneio Romaneio(int? idOrigem, decimal liquidoOrigem, decimal finalOrigem, decimal liquidoDestino, decimal finalDestino,
            string tipo = "ARMAZEM", int? idDestino = 2, DateTime? saida = null)
        {
            // With no saida, DataEHora and DataDaSaida are Dia plus 20 days and DataDaEntrada is
            // one day later. The four weights are taken as given and not derived from each other.
            return new Romaneio
            {
                IdUsuario = 1, DataEHora = saida ?? Dia.AddDays(20), IdItemDeEstoque = 1, IdCultura = 1, IdAnoAgricola = 1, Safra = "VERÃO", TipoDeOrigem = tipo,
                IdLocalOrigem = idOrigem, DataDaSaida = saida ?? Dia.AddDays(20), NumeroNotaFiscalOrigem = "5501", PesoLiquidoOrigem = liquidoOrigem, PesoLiquidoFinalOrigem = finalOrigem,
                IdLocalDestino = idDestino, DataDaEntrada = (saida ?? Dia.AddDays(20)).AddDays(1), PesoLiquidoDestino = liquidoDestino, PesoLiquidoFinalDestino = finalDestino,
                NomeDoItemDeEstoque = "SOJA", CaptionDoLocalDeOrigem = "SILO", NomeDoCliente = "FAZENDA", NomeDoLocalDeDestino = "PORTO", NomeDoMotorista = "CARLOS", Placa = "JKL7M89"
            };
        }

        protected static string N(decimal valor)
        {
            // Formats with at most two decimals in the invariant culture and drops trailing zeros:
            // 1.50m gives "1.5", 2m gives "2" and 1.234m gives "1.23".
            return valor.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        }

        protected List<MovimentoDeEstoqueBO> Movimentos(string origem)
        {
            // Ordered by Id, so the list order is stable and tests can index into it.
            return banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<MovimentoDeEstoqueBO>().Where(m => m.Origem == origem).OrderBy(m => m.Id).ToList());
        }

        protected List<T> Linhas<T>()
        {
            // Reads every row of T in a fresh unit of work.
            return banco.Le(r => WorkingUnit.GetDb().Banco.Tabela<T>().ToList());
        }

        /// <summary>O saldo do item no local ao fim de tudo.</summary>
        protected SaldoDeEstoqueDTO Saldo(int idLocal, int idItem = 1)
        {
            // The far-future cutoff makes the balance cover every movement the tests create.
            return banco.Le(r => r.SaldosDeEstoque.ConsultaSaldo(idLocal, idItem, null, new DateTime(2100, 1, 1)));
        }
    }
}
