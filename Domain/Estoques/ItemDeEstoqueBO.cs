using System;
using Constants.Constants;
using DataTransfer.DTO;

namespace Domain.Estoques
{
    /// <summary>
    /// Item de estoque: o que se guarda nos locais de armazenagem, com a sua unidade de medida e a
    /// conta contábil do estoque.
    /// </summary>
    public class ItemDeEstoqueBO : BasicBO
    {
        public string Nome { get; set; }
        public string GTIN { get; set; }
        public int IdTipo { get; set; }

        /// <summary>Uma das ClassesDeEstoque.</summary>
        public string Classe { get; set; }

        public int? IdUnidadeDeMedida { get; set; }

        /// <summary>Conta contábil do estoque do item, usada nos lançamentos dos movimentos.</summary>
        public int? IdContaContabil { get; set; }

        public bool IsProdutoAgricola { get; set; }

        public bool Ativo { get; set; } = true;

        /// <summary>Marcado por quem altera o item ao lançar um documento, para que ele seja gravado.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsChanged { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public UnidadeDeMedidaBO Unidade
        {
            get { return IdUnidadeDeMedida == null ? null : Repositorio.UnidadesDeMedida.ConsultaUnidade(IdUnidadeDeMedida.Value); }
        }

        /// <summary>Dados fiscais da NF-e: NCM, CEST, origem da mercadoria ("0" a "8") e a unidade tributável (sem ela, a do item).</summary>
        public string CodigoNcm { get; set; }
        public string Cest { get; set; }
        public string OrigemMercadoria { get; set; }
        public int? IdUnidadeDeMedidaTributavel { get; set; }

        /// <summary>Dados ANP de um combustível; nulo para os demais itens.</summary>
        public InfoCombustivelBO InfoCombustivel { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public UnidadeDeMedidaBO UnidadeDeMedidaTributavel
        {
            get { return Repositorio.UnidadesDeMedida.ConsultaUnidade(IdUnidadeDeMedidaTributavel ?? IdUnidadeDeMedida ?? 0); }
        }

        /// <summary>Produto cujo peso em estoque é o líquido depois dos descontos de classificação.</summary>
        public bool DeduzirDescontos { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public int IdUnidade
        {
            get { return IdUnidadeDeMedida ?? 0; }
        }

        public void Atualiza(ItemDeEstoqueDTO dto)
        {
            Nome = dto.Nome?.Trim();
            GTIN = string.IsNullOrWhiteSpace(dto.GTIN) ? null : dto.GTIN.Trim();
            IdTipo = dto.IdTipo;
            Classe = string.IsNullOrWhiteSpace(dto.Classe) ? ClassesDeEstoque.NaoEspecificada : dto.Classe;
            IdUnidadeDeMedida = dto.IdUnidadeDeMedida;
            IdContaContabil = dto.IdContaContabil;
            IsProdutoAgricola = dto.IsProdutoAgricola;
        }

        /// <summary>Recusa o item sem nome, sem tipo, de classe desconhecida ou de unidade inexistente.</summary>
        public void Valida()
        {
            if (string.IsNullOrWhiteSpace(Nome))
                throw new InvalidOperationException("Informe o nome do item de estoque!");
            if (IdTipo <= 0)
                throw new InvalidOperationException("Informe o tipo do item de estoque!");
            if (!ClassesDeEstoque.Classes.Contains(Classe))
                throw new InvalidOperationException("Classe de estoque inválida: " + Classe + "!");
            if (IdUnidadeDeMedida != null && Repositorio.UnidadesDeMedida.ConsultaUnidade(IdUnidadeDeMedida.Value) == null)
                throw new InvalidOperationException("Unidade de medida não encontrada!");
        }
    }
}
