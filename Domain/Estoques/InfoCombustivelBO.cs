namespace Domain.Estoques
{
    /// <summary>Dados de um combustível na NF-e: código e descrição ANP e a alíquota ad rem do ICMS monofásico.</summary>
    public class InfoCombustivelBO
    {
        public string CodigoAnp { get; set; }
        public string NomeAnp { get; set; }
        public decimal? AliquotaIcmsAdRem { get; set; }
    }
}
