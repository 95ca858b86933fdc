namespace Domain.ContabilidadeGerencial
{
    /// <summary>
    /// Empresa do grupo: emitente das notas, com o seu regime tributário (0 = não definido).
    /// </summary>
    public class EmpresaBO : BasicBO
    {
        public string Nome { get; set; }
        public string RazaoSocial { get; set; }
        public string CnpjCpf { get; set; }
        public bool IsJuridica { get; set; }
        public string Telefone { get; set; }
        public int CodigoRegimeTributario { get; set; }
        public byte[] Logotipo { get; set; }
    }
}
