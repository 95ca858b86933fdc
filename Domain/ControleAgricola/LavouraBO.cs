namespace Domain.ControleAgricola
{
    /// <summary>
    /// Lavoura: talhão plantado com uma cultura numa fazenda, num ano agrícola e safra, com a sua área
    /// (ha) e a conta contábil em que se apropriam os insumos aplicados nela.
    /// </summary>
    public class LavouraBO : BasicBO
    {
        public string Nome { get; set; }
        public int IdAnoAgricola { get; set; }
        public string Safra { get; set; }
        public int IdFazenda { get; set; }
        public int IdCultura { get; set; }
        public decimal Area { get; set; }
        public int? IdContaContabil { get; set; }
    }
}
