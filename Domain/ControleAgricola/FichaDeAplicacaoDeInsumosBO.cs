using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using Domain.ContabilidadeGerencial;
using Domain.Estoques;
using Domain.Evento;

namespace Domain.ControleAgricola
{
    /// <summary>
    /// Ficha de aplicação de insumos: as aplicações feitas num dia, numa fazenda e ano agrícola, com
    /// insumos de um local de armazenagem. Cada aplicação sai do estoque com Origem
    /// "AplicacaoDeInsumos" e IdOrigem = Id da aplicação; a ficha tem um lançamento com Origem
    /// "FichaDeAplicacaoDeInsumos" e IdOrigem = Id, a débito da conta de cada lavoura e a crédito da
    /// conta de estoque de cada item.
    /// </summary>
    public class FichaDeAplicacaoDeInsumosBO : BasicBO
    {
        public const string OrigemDasAplicacoes = "AplicacaoDeInsumos";
        public const string OrigemDoLancamento = "FichaDeAplicacaoDeInsumos";

        public int IdAnoAgricola { get; set; }
        public int IdFazenda { get; set; }
        public int IdLocalDeArmazenagem { get; set; }
        public DateTime DataDaAplicacao { get; set; }
        public string Responsavel { get; set; }
        public List<Aplicacao> Aplicacoes { get; set; } = new List<Aplicacao>();

        /// <summary>
        /// Copia a ficha e as aplicações; a aplicação de mesmo Uid (ou Id) mantém o seu Id. Recusa a
        /// ficha sem aplicações, a lavoura de outra fazenda ou ano e a quantidade não positiva.
        /// </summary>
        public void Atualiza(FichaDeAplicacaoDeInsumosDTO dto)
        {
            var aplicacoes = dto.Aplicacoes ?? new List<FichaDeAplicacaoDeInsumosDTO.AplicacaoDTO>();
            if (aplicacoes.Count == 0)
                throw new InvalidOperationException("Informe as aplicações da ficha!");
            if (aplicacoes.Any(a => a.QuantidadeTotal <= 0 || a.Area < 0 || a.Dose < 0))
                throw new InvalidOperationException("A quantidade de cada aplicação deve ser maior que zero!");
            foreach (var aplicacao in aplicacoes)
            {
                var lavoura = Repositorio.Lavouras.Consulta(aplicacao.IdLavoura);
                if (lavoura == null || lavoura.IdFazenda != dto.IdFazenda || lavoura.IdAnoAgricola != dto.IdAnoAgricola)
                    throw new InvalidOperationException(string.Format("Lavoura {0} não encontrada na fazenda e ano agrícola da ficha!", aplicacao.IdLavoura));
                if (Repositorio.ItensDeEstoque.Consulta(aplicacao.IdItemDeEstoque) == null)
                    throw new InvalidOperationException(string.Format("Item de estoque {0} não encontrado!", aplicacao.IdItemDeEstoque));
            }
            IdAnoAgricola = dto.IdAnoAgricola;
            IdFazenda = dto.IdFazenda;
            IdLocalDeArmazenagem = dto.IdLocalDeArmazenagem;
            DataDaAplicacao = dto.DataDaAplicacao.Date;
            Responsavel = dto.Responsavel;
            Aplicacoes = aplicacoes.Select(a =>
            {
                var anterior = Aplicacoes.FirstOrDefault(x => (a.Uid != Guid.Empty && x.Uid == a.Uid) || (a.Id != 0 && x.Id == a.Id));
                return new Aplicacao
                {
                    Repositorio = Repositorio,
                    Id = anterior?.Id ?? 0,
                    IdFicha = Id,
                    Uid = anterior?.Uid ?? (a.Uid == Guid.Empty ? Guid.NewGuid() : a.Uid),
                    IdLavoura = a.IdLavoura,
                    IdItemDeEstoque = a.IdItemDeEstoque,
                    Area = a.Area,
                    Dose = a.Dose,
                    QuantidadeTotal = a.QuantidadeTotal
                };
            }).ToList();
        }

        /// <summary>As saídas das aplicações nas fichas de estoque do local (a sem lote de cada item). Devolve os eventos das fichas.</summary>
        public List<EventoBO> BaixaEstoques(List<FichaDeEstoqueBO> fichas)
        {
            var tocadas = new List<FichaDeEstoqueBO>();
            foreach (var aplicacao in Aplicacoes)
            {
                var ficha = fichas.Where(f => f.IdItemDeEstoque == aplicacao.IdItemDeEstoque && f.IdLocalDeArmazenagem == IdLocalDeArmazenagem)
                    .OrderBy(f => f.IdLote.HasValue).FirstOrDefault()
                    ?? throw new InvalidOperationException(string.Format("Ficha de estoque do item {0} não encontrada!", aplicacao.IdItemDeEstoque));
                ficha.Saida(OrigemDasAplicacoes, aplicacao.Id, DataDaAplicacao, aplicacao.QuantidadeTotal, "Aplicação de insumos da ficha " + Id);
                if (!tocadas.Contains(ficha))
                    tocadas.Add(ficha);
            }
            return tocadas.SelectMany(f => f.Recalcula()).ToList();
        }

        public void AdicionaAplicacao(Aplicacao aplicacao)
        {
            aplicacao.Repositorio = Repositorio;
            aplicacao.IdFicha = Id;
            Aplicacoes.Add(aplicacao);
        }

        public void RemoveAplicacao(Guid uid)
        {
            Aplicacoes.RemoveAll(a => a.Uid == uid);
        }

        /// <summary>A saída de uma aplicação na ficha de estoque, na data da ficha. Devolve o evento da ficha.</summary>
        public List<EventoBO> BaixaEstoque(FichaDeEstoqueBO ficha, Aplicacao aplicacao)
        {
            if (aplicacao.QuantidadeTotal <= 0)
                throw new InvalidOperationException("A quantidade de cada aplicação deve ser maior que zero!");
            ficha.Saida(OrigemDasAplicacoes, aplicacao.Id, DataDaAplicacao, aplicacao.QuantidadeTotal, "Aplicação de insumos da ficha " + Id);
            return ficha.Recalcula();
        }

        /// <summary>
        /// Refaz a saída de uma aplicação alterada: tira a saída anterior da ficha de estoque de origem
        /// e lança a nova, na data desta ficha, na ficha posterior (outro local ou item) ou na mesma.
        /// </summary>
        public List<EventoBO> AlteraBaixaDeEstoque(FichaDeEstoqueBO ficha, FichaDeEstoqueBO fichaPosterior, Aplicacao aplicacao)
        {
            var eventos = ExcluiBaixaDeEstoque(ficha, aplicacao);
            if (fichaPosterior == null)
                return BaixaEstoque(ficha, aplicacao);
            eventos.AddRange(BaixaEstoque(fichaPosterior, aplicacao));
            return eventos;
        }

        /// <summary>Tira a saída de uma aplicação da ficha de estoque. Devolve o evento da ficha.</summary>
        public List<EventoBO> ExcluiBaixaDeEstoque(FichaDeEstoqueBO ficha, Aplicacao aplicacao)
        {
            ficha.Itens.RemoveAll(i => i.Origem == OrigemDasAplicacoes && i.IdOrigem == aplicacao.Id);
            Repositorio.MovimentosDeEstoque.ExcluiMovimentos(OrigemDasAplicacoes, aplicacao.Id);
            return ficha.Recalcula();
        }

        /// <summary>
        /// O lançamento da ficha, com o valor das saídas das aplicações; substitui o lançamento
        /// anterior da ficha. Vazio quando as saídas não têm valor.
        /// </summary>
        public List<LancamentoContabilBO> Contabiliza()
        {
            Repositorio.LancamentosContabeis.Exclui(OrigemDoLancamento, Id);
            var partidas = new List<LancamentoContabilBO.Partida>();
            foreach (var aplicacao in Aplicacoes)
            {
                var valor = Repositorio.MovimentosDeEstoque.ListaMovimentos(OrigemDasAplicacoes, aplicacao.Id).Sum(m => m.IsEntrada ? -m.Valor : m.Valor);
                if (valor == 0)
                    continue;
                var lavoura = Repositorio.Lavouras.Consulta(aplicacao.IdLavoura);
                var item = Repositorio.ItensDeEstoque.Consulta(aplicacao.IdItemDeEstoque);
                partidas.Add(new LancamentoContabilBO.Partida { IdContaContabil = lavoura.IdContaContabil ?? throw new InvalidOperationException("A lavoura " + lavoura.Nome + " não tem conta contábil!"), ValorDebito = valor });
                partidas.Add(new LancamentoContabilBO.Partida { IdContaContabil = item.IdContaContabil ?? throw new InvalidOperationException("O item de estoque " + item.Nome + " não tem conta contábil!"), ValorCredito = valor });
            }
            if (partidas.Count == 0)
                return new List<LancamentoContabilBO>();
            var lancamento = new LancamentoContabilBO
            {
                Repositorio = Repositorio,
                Origem = OrigemDoLancamento,
                IdOrigem = Id,
                DataReferencia = DataDaAplicacao,
                Historico = "Aplicação de insumos da ficha " + Id,
                Partidas = partidas
            };
            lancamento.Valida();
            return new List<LancamentoContabilBO> { lancamento };
        }

        /// <summary>Aplicação de um insumo numa lavoura: área, dose por hectare e quantidade total.</summary>
        public class Aplicacao : BasicBO
        {
            public int IdFicha { get; set; }
            public Guid Uid { get; set; }
            public int IdLavoura { get; set; }
            public int IdItemDeEstoque { get; set; }
            public decimal Area { get; set; }
            public decimal Dose { get; set; }
            public decimal QuantidadeTotal { get; set; }
        }
    }
}
