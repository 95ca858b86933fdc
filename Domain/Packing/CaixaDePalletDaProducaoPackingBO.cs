namespace Domain.Packing
{
    /// <summary>Uma caixa de um pallet da produção e a embaladeira que a embalou.</summary>
    public class CaixaDePalletDaProducaoPackingBO : BasicBO
    {
        public int IdPalletDaProducao { get; set; }
        public int IdEmbaladeira { get; set; }
    }
}
