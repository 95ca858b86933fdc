using System;

namespace Domain.Imobilizado
{
    /// <summary>Manutenção prevista para um item do imobilizado.</summary>
    public class ManutencaoAgendadaBO : BasicBO
    {
        public int IdItemDeImobilizado { get; set; }
        public DateTime Data { get; set; }
        public string Descricao { get; set; }
    }
}
