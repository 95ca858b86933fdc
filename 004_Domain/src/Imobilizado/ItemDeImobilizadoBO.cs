using System.Linq;
using DataAccess.Context;
using Domain.ContabilidadeGerencial;
using Newtonsoft.Json;

namespace Domain.Imobilizado
{
    /// <summary>Item do inventário do imobilizado (máquina, veículo, equipamento).</summary>
    public class ItemDeImobilizadoBO : BasicBO
    {
        public string Nome { get; set; }

        /// <summary>Dono do item quando é de terceiro (cliente/fornecedor); 0 quando é da empresa.</summary>
        public int IdProprietario { get; set; }

        [JsonIgnore]
        public ClienteFornecedorBO Proprietario
        {
            get { return WorkingUnit.GetDb().Banco.Tabela<ClienteFornecedorBO>().FirstOrDefault(c => c.Id == IdProprietario); }
        }
    }
}
