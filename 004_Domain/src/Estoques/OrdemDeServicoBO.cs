using System.Collections.Generic;

namespace Domain.Estoques
{
    /// <summary>
    /// Ordem de serviço; as requisições de materiais feitas para ela não retiram nem devolvem
    /// material quando a ordem está "Cancelada" ou "Encerrada".
    /// </summary>
    public class OrdemDeServicoBO : BasicBO
    {
        public string Situacao { get; set; }

        /// <summary>Máquinas (itens do imobilizado) da ordem.</summary>
        public List<MaquinaBO> Maquinas { get; set; } = new List<MaquinaBO>();

        public class MaquinaBO
        {
            public int Id { get; set; }
            public int IdItemDeImobilizado { get; set; }
        }

        /// <summary>Apontamento de operação da ordem, com a máquina usada.</summary>
        public class ApontamentoBO : BasicBO
        {
            public int IdOrdemDeServico { get; set; }
            public int? IdItemDeImobilizado { get; set; }
        }
    }
}
