namespace Domain.Imobilizado
{
    /// <summary>Item do inventário do imobilizado (máquina, veículo, equipamento).</summary>
    public class ItemDeImobilizadoBO : BasicBO
    {
    }
}
