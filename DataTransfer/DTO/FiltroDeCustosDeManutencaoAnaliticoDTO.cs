using System;

namespace DataTransfer.DTO
{
    /// <summary>Período das manutenções (datas inclusive); item e tipo quando informados.</summary>
    public class FiltroDeCustosDeManutencaoAnaliticoDTO
    {
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public int? IdItemDeImobilizado { get; set; }
        public string Tipo { get; set; }
    }
}
