using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.Evento;
using Newtonsoft.Json;
using RemoteMobileDataTransfer.Events;

namespace Domain.Estoques
{
    /// <summary>
    /// Ordem de serviço; as requisições de materiais feitas para ela não retiram nem devolvem
    /// material quando a ordem está "Cancelada" ou "Encerrada".
    /// Uma ordem executa uma operação agrícola em lavouras (com a área de cada uma) e prevê os
    /// insumos a usar. As retiradas dos insumos são movimentos de estoque com Origem
    /// "InsumoDaOrdemDeServico" e IdOrigem = Id da linha do insumo; o lançamento de cada uma tem
    /// Origem "MovimentoDeEstoque" e IdOrigem = Id do movimento. Os apontamentos de operação
    /// (horas de máquina e combustível) são guardados à parte.
    /// </summary>
    public class OrdemDeServicoBO : BasicBO
    {
        public const string OrigemDasRetiradas = "InsumoDaOrdemDeServico";

        public string Situacao { get; set; }
        public DateTime DataDeEmissao { get; set; }
        public int IdAnoAgricola { get; set; }
        public string Safra { get; set; }
        public int IdFazenda { get; set; }
        public int IdCultura { get; set; }
        public int IdOperacaoAgricola { get; set; }
        public string Observacao { get; set; }
        public int IdUsuario { get; set; }
        public int NumeroDeAprovacoes { get; set; }
        public DateTime? DataDeEncerramento { get; set; }

        /// <summary>Preço por hectare do serviço, da medição do encerramento.</summary>
        public decimal ValorPorHa { get; set; }

        /// <summary>A ordem de compra do serviço terceirizado, e a situação do seu pagamento.</summary>
        public int? IdOrdemDeCompra { get; set; }
        public string SituacaoDePagamento { get; set; }

        public List<LavouraDaOrdemBO> Lavouras { get; set; } = new List<LavouraDaOrdemBO>();
        public List<InsumoBO> Insumos { get; set; } = new List<InsumoBO>();

        /// <summary>Máquinas (itens do imobilizado) da ordem.</summary>
        public List<MaquinaBO> Maquinas { get; set; } = new List<MaquinaBO>();

        [JsonIgnore]
        public decimal AreaTotal
        {
            get { return Lavouras.Sum(l => l.Area); }
        }

        [JsonIgnore]
        public IEnumerable<int> IdsItensDeEstoque
        {
            get { return Insumos.Select(i => i.IdItemDeEstoque).Distinct().ToList(); }
        }

        /// <summary>O previsto, o retirado e o que falta retirar de cada insumo; lido de novo a cada vez.</summary>
        [JsonIgnore]
        public BalancoDeOrdemDeServico Balanco
        {
            get
            {
                var ids = Insumos.Where(i => i.Id != 0).ToDictionary(i => i.Id, i => i.IdItemDeEstoque);
                var movimentos = ids.Count == 0 ? new List<MovimentoDeEstoqueBO>()
                    : ids.Keys.SelectMany(id => Repositorio.MovimentosDeEstoque.ListaMovimentos(OrigemDasRetiradas, id)).ToList();
                var balanco = new BalancoDeOrdemDeServico
                {
                    IdOrdemDeServico = Id,
                    Movimentos = movimentos.OrderBy(m => m.Data).ThenBy(m => m.Id).Select(m => new BalancoDeOrdemDeServico.Movimento
                    {
                        Id = m.Id, Data = m.Data, IdItem = m.IdItemDeEstoque, IdLocalDeArmazenagem = m.IdLocalDeArmazenagem,
                        IsEntrada = m.IsEntrada, Quantidade = m.Quantidade, Valor = m.Valor
                    }).ToList()
                };
                balanco.Itens = Insumos.GroupBy(i => i.IdItemDeEstoque).Select(g =>
                {
                    var doItem = balanco.Movimentos.Where(m => m.IdItem == g.Key).ToList();
                    var retirado = doItem.Sum(m => m.IsEntrada ? -m.Quantidade : m.Quantidade);
                    var previsto = g.Sum(i => i.Quantidade);
                    return new BalancoDeOrdemDeServico.Item
                    {
                        IdItemDeEstoque = g.Key, QuantidadePrevista = previsto, QuantidadeRetirada = retirado,
                        ValorRetirado = doItem.Sum(m => m.IsEntrada ? -m.Valor : m.Valor), SaldoARetirar = Math.Max(0, previsto - retirado)
                    };
                }).ToList();
                return balanco;
            }
        }

        /// <summary>Os itens da ordem gravada que não constam dos dados recebidos.</summary>
        public IEnumerable<int> IdentificaInsumosExcluidos(OrdemDeServicoDTO dto)
        {
            var novos = (dto.Insumos ?? new List<OrdemDeServicoDTO.InsumoDTO>()).Select(i => i.IdItemDeEstoque).ToList();
            return IdsItensDeEstoque.Where(i => !novos.Contains(i)).ToList();
        }

        /// <summary>
        /// Copia os dados da ordem e anota o usuário. Uma linha de insumo do mesmo item mantém o seu
        /// Id (e com ele as retiradas já feitas). Recusa a ordem encerrada ou cancelada, a operação ou
        /// a lavoura inexistentes e o insumo repetido ou de quantidade negativa.
        /// </summary>
        public void Atualiza(OrdemDeServicoDTO dto, int idUsuario)
        {
            if (Situacao == "Encerrada" || Situacao == "Cancelada")
                throw new InvalidOperationException("A ordem de serviço está " + Situacao.ToLower() + "!");
            if (Repositorio.OperacoesAgricolas.Consulta(dto.IdOperacaoAgricola) == null)
                throw new InvalidOperationException("Operação agrícola não encontrada!");
            var lavouras = dto.Lavouras ?? new List<OrdemDeServicoDTO.LavouraDTO>();
            if (lavouras.Any(l => Repositorio.Lavouras.Consulta(l.IdLavoura) == null))
                throw new InvalidOperationException("Lavoura não encontrada!");
            var insumos = dto.Insumos ?? new List<OrdemDeServicoDTO.InsumoDTO>();
            if (insumos.GroupBy(i => i.IdItemDeEstoque).Any(g => g.Count() > 1))
                throw new InvalidOperationException("Há insumo repetido na ordem de serviço!");
            foreach (var insumo in insumos)
                if (Repositorio.ItensDeEstoque.Consulta(insumo.IdItemDeEstoque) == null)
                    throw new InvalidOperationException(string.Format("Item de estoque {0} não encontrado!", insumo.IdItemDeEstoque));
            if (insumos.Any(i => i.Quantidade < 0 || i.Dose < 0))
                throw new InvalidOperationException("A dose e a quantidade dos insumos não podem ser negativas!");

            Situacao = string.IsNullOrEmpty(Situacao) ? "Aberta" : Situacao;
            DataDeEmissao = dto.DataDeEmissao.Date;
            IdAnoAgricola = dto.IdAnoAgricola;
            Safra = dto.Safra;
            IdFazenda = dto.IdFazenda;
            IdCultura = dto.IdCultura;
            IdOperacaoAgricola = dto.IdOperacaoAgricola;
            Observacao = dto.Observacao;
            IdOrdemDeCompra = dto.IdOrdemDeCompra;
            SituacaoDePagamento = dto.SituacaoDePagamento;
            IdUsuario = idUsuario;
            Lavouras = lavouras.Select(l => new LavouraDaOrdemBO { IdLavoura = l.IdLavoura, Area = l.Area }).ToList();
            Maquinas = (dto.IdsItensDeImobilizado ?? new List<int>()).Distinct().Select(i => new MaquinaBO { Id = Maquinas.FirstOrDefault(m => m.IdItemDeImobilizado == i)?.Id ?? 0, IdItemDeImobilizado = i }).ToList();
            Insumos = insumos.Select(i => new InsumoBO
            {
                Id = Insumos.FirstOrDefault(a => a.IdItemDeEstoque == i.IdItemDeEstoque)?.Id ?? 0,
                IdItemDeEstoque = i.IdItemDeEstoque,
                Dose = i.Dose,
                Quantidade = i.Quantidade
            }).ToList();
        }

        /// <summary>
        /// As saídas dos insumos retirados, sem valor: SaldosDeEstoque.Valida as valoriza pelo custo
        /// médio. Recusa a ordem encerrada ou cancelada e o item que não está na ordem.
        /// </summary>
        public List<MovimentoDeEstoqueBO> BaixaEstoques(MovimentacaoDeInsumosDTO dto)
        {
            ValidaMovimentacao();
            if (dto.Itens == null || dto.Itens.Count == 0 || dto.Itens.Any(i => i.Quantidade <= 0))
                throw new InvalidOperationException("Informe os itens a retirar, com quantidade maior que zero!");
            return dto.Itens.Select(i => Movimento(i.IdItemDeEstoque, i.IdLote, dto.IdLocalDeArmazenagem, dto.Data, i.Quantidade, false)).ToList();
        }

        /// <summary>Por retirada: débito na conta da operação, crédito na conta de estoque do item.</summary>
        public List<LancamentoContabilBO> ContabilizaRetiradasDeEstoque(MovimentacaoDeInsumosDTO dto, IEnumerable<MovimentoDeEstoqueBO> movimentos)
        {
            return movimentos.Where(m => m.Valor != 0).Select(m => Lancamento("MovimentoDeEstoque", m.Id, m.Data, m.Historico, ContaDaOperacao(), ContaDoItem(m.IdItemDeEstoque), m.Valor)).ToList();
        }

        /// <summary>A saída de um insumo retirado pelo aplicativo, sem valor (SaldosDeEstoque.Valida a valoriza).</summary>
        public MovimentoDeEstoqueBO BaixaEstoque(RetiradaDeInsumoIncluida evento)
        {
            ValidaMovimentacao();
            if (evento.Quantidade <= 0)
                throw new InvalidOperationException("A quantidade a retirar deve ser maior que zero!");
            return ComItem(Movimento(evento.IdItemDeEstoque, evento.IdLote, evento.IdLocalDeArmazenagem, evento.Data, evento.Quantidade, false));
        }

        /// <summary>
        /// A entrada de um insumo devolvido pelo aplicativo, pelo custo médio das retiradas do item na
        /// ordem. Recusa devolver mais do que foi retirado.
        /// </summary>
        public MovimentoDeEstoqueBO DevolveEstoque(DevolucaoDeInsumoIncluida evento)
        {
            ValidaMovimentacao();
            var retirado = Balanco.Itens.FirstOrDefault(i => i.IdItemDeEstoque == evento.IdItemDeEstoque);
            if (evento.Quantidade <= 0 || retirado == null || evento.Quantidade > retirado.QuantidadeRetirada)
                throw new InvalidOperationException(string.Format("A quantidade devolvida deve ser maior que zero e no máximo a retirada na OS ({0})!", retirado?.QuantidadeRetirada ?? 0));
            var movimento = ComItem(Movimento(evento.IdItemDeEstoque, evento.IdLote, evento.IdLocalDeArmazenagem, evento.Data, evento.Quantidade, true));
            movimento.Valor = evento.Quantidade == retirado.QuantidadeRetirada ? retirado.ValorRetirado
                : Math.Round(evento.Quantidade * retirado.ValorRetirado / retirado.QuantidadeRetirada, 2);
            return movimento;
        }

        /// <summary>A retirada: débito na conta da operação, crédito na conta de estoque do item.</summary>
        public LancamentoContabilBO ContabilizaRetiradaDeEstoque(MovimentoDeEstoqueBO movimento)
        {
            return Lancamento("MovimentoDeEstoque", movimento.Id, movimento.Data, movimento.Historico, ContaDaOperacao(), ContaDoItem(movimento.IdItemDeEstoque), movimento.Valor);
        }

        /// <summary>A devolução: débito na conta de estoque do item, crédito na conta da operação.</summary>
        public LancamentoContabilBO ContabilizaDevolucaoDeEstoque(MovimentoDeEstoqueBO movimento)
        {
            return Lancamento("MovimentoDeEstoque", movimento.Id, movimento.Data, movimento.Historico, ContaDoItem(movimento.IdItemDeEstoque), ContaDaOperacao(), movimento.Valor);
        }

        private MovimentoDeEstoqueBO ComItem(MovimentoDeEstoqueBO movimento)
        {
            movimento.ItemDeEstoque = Repositorio.ItensDeEstoque.Consulta(movimento.IdItemDeEstoque);
            return movimento;
        }

        /// <summary>Encerra a ordem na data informada (hoje, sem data). Recusa a ordem já encerrada ou cancelada.</summary>
        public void Encerra(EncerramentoDeOrdemDeServicoDTO dto)
        {
            if (Situacao == "Encerrada" || Situacao == "Cancelada")
                throw new InvalidOperationException("A ordem de serviço já está " + Situacao.ToLower() + "!");
            Situacao = "Encerrada";
            DataDeEncerramento = (dto.DataDeEncerramento ?? DateTime.Today).Date;
        }

        /// <summary>
        /// O serviço interno prestado: valor por hectare vezes a área, a débito da conta da operação e
        /// a crédito da conta do parâmetro CONTA_CONTABIL_SERVICOS_INTERNOS.
        /// </summary>
        public LancamentoContabilBO ContabilizaPrestacaoDeServicosInterna()
        {
            var contaDeServicos = Repositorio.ParametrosDeSistema.ValorDeParametroAsInt("CONTA_CONTABIL_SERVICOS_INTERNOS");
            if (contaDeServicos == 0)
                throw new InvalidOperationException("Informe a conta contábil dos serviços internos (parâmetro CONTA_CONTABIL_SERVICOS_INTERNOS)!");
            return Lancamento("OrdemDeServico", Id, DataDeEncerramento ?? DateTime.Today, "Prestação de serviços internos da OS " + Id,
                ContaDaOperacao(), contaDeServicos, Math.Round(ValorPorHa * AreaTotal, 2));
        }

        private void ValidaMovimentacao()
        {
            if (Situacao == "Encerrada" || Situacao == "Cancelada")
                throw new InvalidOperationException("A ordem de serviço está " + Situacao.ToLower() + "!");
        }

        private MovimentoDeEstoqueBO Movimento(int idItem, int? idLote, int idLocal, DateTime data, decimal quantidade, bool isEntrada)
        {
            var insumo = Insumos.FirstOrDefault(i => i.IdItemDeEstoque == idItem && i.Id != 0)
                ?? throw new InvalidOperationException(string.Format("O item {0} não está na ordem de serviço {1}!", idItem, Id));
            return new MovimentoDeEstoqueBO
            {
                Repositorio = Repositorio,
                Origem = OrigemDasRetiradas,
                IdOrigem = insumo.Id,
                Data = data.Date,
                IdLocalDeArmazenagem = idLocal,
                IdItemDeEstoque = idItem,
                IdLote = idLote,
                IsEntrada = isEntrada,
                Quantidade = quantidade,
                Historico = (isEntrada ? "Devolução de insumo da OS " : "Retirada de insumo da OS ") + Id
            };
        }

        private int ContaDaOperacao()
        {
            var operacao = Repositorio.OperacoesAgricolas.Consulta(IdOperacaoAgricola);
            return operacao?.IdContaContabil ?? throw new InvalidOperationException(string.Format("A operação agrícola {0} não tem conta contábil!", operacao?.Nome ?? IdOperacaoAgricola.ToString()));
        }

        private int ContaDoItem(int idItem)
        {
            var item = Repositorio.ItensDeEstoque.Consulta(idItem);
            return item?.IdContaContabil ?? throw new InvalidOperationException(string.Format("O item de estoque {0} não tem conta contábil!", item?.Nome ?? idItem.ToString()));
        }

        /// <summary>Um lançamento validado de débito numa conta e crédito noutra.</summary>
        private LancamentoContabilBO Lancamento(string origem, int idOrigem, DateTime data, string historico, int contaDebito, int contaCredito, decimal valor)
        {
            var lancamento = new LancamentoContabilBO
            {
                Repositorio = Repositorio,
                Origem = origem,
                IdOrigem = idOrigem,
                DataReferencia = data,
                Historico = historico,
                Partidas = new List<LancamentoContabilBO.Partida>
                {
                    new LancamentoContabilBO.Partida { IdContaContabil = contaDebito, ValorDebito = valor },
                    new LancamentoContabilBO.Partida { IdContaContabil = contaCredito, ValorCredito = valor }
                }
            };
            lancamento.Valida();
            return lancamento;
        }

        public class LavouraDaOrdemBO
        {
            public int IdLavoura { get; set; }
            public decimal Area { get; set; }
        }

        /// <summary>Insumo previsto: dose por hectare e quantidade total.</summary>
        public class InsumoBO
        {
            public int Id { get; set; }
            public int IdItemDeEstoque { get; set; }
            public decimal Dose { get; set; }
            public decimal Quantidade { get; set; }
        }

        public class MaquinaBO
        {
            public int Id { get; set; }
            public int IdItemDeImobilizado { get; set; }
        }

        /// <summary>
        /// Apontamento de operação: período, área trabalhada, máquina e operador, e o combustível
        /// abastecido, que sai da ficha do local de abastecimento com Origem "Apontamento de OS".
        /// </summary>
        public class ApontamentoBO : BasicBO
        {
            public const string Origem = "Apontamento de OS";

            public int IdOrdemDeServico { get; set; }
            public int? IdItemDeImobilizado { get; set; }
            public int? IdColaborador { get; set; }
            public DateTime? DataEHoraInicio { get; set; }
            public DateTime? DataEHoraTermino { get; set; }
            public decimal AreaTrabalhada { get; set; }
            public decimal Horas { get; set; }
            public int? IdCombustivel { get; set; }
            public int? IdLocalDeAbastecimento { get; set; }
            public decimal QuantidadeDeCombustivel { get; set; }

            public void Atualiza(ApontamentoDeOrdemDeServicoDTO dto)
            {
                IdOrdemDeServico = dto.IdOrdemDeServico;
                IdItemDeImobilizado = dto.IdItemDeImobilizado;
                IdColaborador = dto.IdColaborador;
                DataEHoraInicio = dto.DataEHoraInicio;
                DataEHoraTermino = dto.DataEHoraTermino;
                AreaTrabalhada = dto.AreaTrabalhada;
                Horas = dto.Horas;
                IdCombustivel = dto.IdCombustivel;
                IdLocalDeAbastecimento = dto.IdLocalDeAbastecimento;
                QuantidadeDeCombustivel = dto.QuantidadeDeCombustivel;
            }

            public void Atualiza(ApontamentoDeOrdemDeServicoAtualizado evento)
            {
                IdOrdemDeServico = evento.IdOrdem;
                IdItemDeImobilizado = evento.IdItemDeImobilizado;
                IdColaborador = evento.IdColaborador;
                DataEHoraInicio = evento.DataEHoraInicio;
                DataEHoraTermino = evento.DataEHoraTermino;
                AreaTrabalhada = evento.AreaTrabalhada;
                Horas = evento.Horas;
                IdCombustivel = evento.IdCombustivel;
                IdLocalDeAbastecimento = evento.IdLocalDeAbastecimento;
                QuantidadeDeCombustivel = evento.QuantidadeDeCombustivel;
            }

            /// <summary>
            /// Recusa a ordem inexistente, encerrada ou cancelada, o término antes do início, os valores
            /// negativos e o combustível sem item, local ou data de término.
            /// </summary>
            public void Valida()
            {
                var ordem = Repositorio.OrdensDeServicos.ConsultaOrdem(IdOrdemDeServico)
                    ?? throw new InvalidOperationException("Ordem de serviço não encontrada!");
                ordem.ValidaMovimentacao();
                if (DataEHoraInicio > DataEHoraTermino)
                    throw new InvalidOperationException("O término do apontamento não pode ser anterior ao início!");
                if (AreaTrabalhada < 0 || Horas < 0 || QuantidadeDeCombustivel < 0)
                    throw new InvalidOperationException("A área, as horas e o combustível não podem ser negativos!");
                if (QuantidadeDeCombustivel > 0 && (IdCombustivel == null || IdLocalDeAbastecimento == null || DataEHoraTermino == null))
                    throw new InvalidOperationException("Informe o combustível, o local de abastecimento e o término do apontamento!");
            }

            /// <summary>
            /// A saída do combustível na ficha, na data do término; uma saída anterior deste apontamento
            /// é substituída. Devolve o evento da ficha.
            /// </summary>
            public List<EventoBO> BaixaEstoqueDeCombustivel(FichaDeEstoqueBO ficha)
            {
                ficha.Itens.RemoveAll(i => i.Origem == Origem && i.IdOrigem == Id);
                Repositorio.MovimentosDeEstoque.ExcluiMovimentos(Origem, Id);
                ficha.Saida(Origem, Id, DataEHoraTermino.Value.Date, QuantidadeDeCombustivel, "Combustível do apontamento " + Id + " da OS " + IdOrdemDeServico);
                return ficha.Recalcula();
            }

            /// <summary>
            /// O consumo do combustível, a débito da conta da operação da ordem e a crédito da conta de
            /// estoque do combustível; o lançamento anterior do apontamento é reaproveitado.
            /// </summary>
            public LancamentoContabilBO ContabilizaConsumoDeCombustivel(decimal valor)
            {
                var ordem = Repositorio.OrdensDeServicos.ConsultaOrdem(IdOrdemDeServico);
                ordem.Repositorio = ordem.Repositorio ?? Repositorio;
                var novo = ordem.Lancamento(Origem, Id, DataEHoraTermino.Value.Date, "Combustível do apontamento " + Id + " da OS " + IdOrdemDeServico,
                    ordem.ContaDaOperacao(), ordem.ContaDoItem(IdCombustivel.Value), valor);
                var anterior = Repositorio.LancamentosContabeis.Consulta(Origem, Id);
                if (anterior == null)
                    return novo;
                anterior.DataReferencia = novo.DataReferencia;
                anterior.Historico = novo.Historico;
                anterior.Partidas = novo.Partidas;
                return anterior;
            }
        }
    }
}
