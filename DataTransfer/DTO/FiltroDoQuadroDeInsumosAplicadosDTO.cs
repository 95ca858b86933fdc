namespace DataTransfer.DTO
{
    /// <summary>Ano agrícola e safra (vazia: todas), e a fazenda (0 ou nula: todas).</summary>
    public class FiltroDoQuadroDeInsumosAplicadosDTO
    {
        public int IdAnoAgricola { get; set; }
        public string Safra { get; set; }
        public int? IdFazenda { get; set; }
    }
}
