namespace Domain.ContabilidadeGerencial
{
    /// <summary>Endereço de um estabelecimento, guardado com a inscrição estadual.</summary>
    public class EnderecoBO
    {
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string Cep { get; set; }
        public MunicipioBO Municipio { get; set; }
    }
}
