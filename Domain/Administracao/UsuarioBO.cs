namespace Domain.Administracao
{
    public class UsuarioBO : BasicBO
    {
        public string Nome { get; set; }

        /// <summary>MD5 em hexadecimal da senha.</summary>
        public string Senha { get; set; }

        public int IdPerfil { get; set; }

        public bool Ativo { get; set; } = true;

        /// <summary>Valor líquido máximo (moeda corrente) das ordens de compra que o usuário aprova.</summary>
        public decimal ValorAlcadaCompras { get; set; }
    }
}
