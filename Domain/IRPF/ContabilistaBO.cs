namespace Domain.IRPF
{
    /// <summary>Contabilista responsável pela escrituração, autorizado a obter o XML das NF-e.</summary>
    public class ContabilistaBO : BasicBO
    {
        public string Nome { get; set; }
        public string Cnpj { get; set; }
        public string Cpf { get; set; }
    }
}
