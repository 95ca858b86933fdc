using System;

namespace Domain.Compras
{
    /// <summary>Mapa de cotações de que a ordem de compra saiu.</summary>
    public class MapaDeCotacoesBO : BasicBO
    {
        public DateTime Data { get; set; }
        public string Descricao { get; set; }
    }
}
