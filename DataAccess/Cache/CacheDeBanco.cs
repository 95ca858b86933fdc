using System.Collections.Generic;
using Domain.Administracao;
using Domain.ContabilidadeGerencial;
using Domain.Estoques;

namespace DataAccess.Cache
{
    public class CacheDeBanco
    {
        /// <summary>Cópias dos itens de estoque por Id; nulo = a recarregar.</summary>
        public Dictionary<int, ItemDeEstoqueBO> ItensDeEstoque { get; set; }

        /// <summary>Cópias das unidades de medida por Id; nulo = a recarregar.</summary>
        public Dictionary<int, UnidadeDeMedidaBO> UnidadesDeMedida { get; set; }

        /// <summary>Cópias dos parâmetros de sistema por nome; nulo = a recarregar.</summary>
        public Dictionary<string, ParametroDeSistemaBO> ParametrosDeSistema { get; set; }

        /// <summary>Cópias dos clientes e fornecedores por Id; nulo = a recarregar.</summary>
        public Dictionary<int, ClienteFornecedorBO> ClientesFornecedores { get; set; }
    }
}
