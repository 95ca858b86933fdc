namespace Domain.ContabilidadeGerencial
{
    /// <summary>Empresa do grupo (pessoa jurídica ou produtor rural pessoa física).</summary>
    public class EmpresaBO : BasicBO
    {
        /// <summary>Nome fantasia.</summary>
        public string Nome { get; set; }
        public string RazaoSocial { get; set; }

        /// <summary>CNPJ ou CPF formatado (00.000.000/0000-00 ou 000.000.000-00).</summary>
        public string CnpjCpf { get; set; }
        public bool IsJuridica { get; set; }

        /// <summary>CRT da NF-e (1, 2 ou 3); 0 quando não definido.</summary>
        public int CodigoRegimeTributario { get; set; }
        public string Telefone { get; set; }
        public byte[] Logotipo { get; set; }
        public bool Ativa { get; set; } = true;
    }
}
