namespace Constants.VO
{
    /// <summary>
    /// Classe de transporte de dados de usuário
    /// </summary>
    public class UsuarioVO
    {
        /// <summary>
        /// Identificador do usuario
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Nome do usuário
        /// </summary>
        public string Nome { get; set; }

        /// <summary>
        /// Cnstrutor padrão, desnecessário passar parâmetros
        /// </summary>
        public UsuarioVO()
        {

        }

        /// <summary>
        /// Construtor sobrecarregado, necessário passar Id e Nome.
        /// </summary>
        /// <param name="id">Identificador do usuário</param>
        /// <param name="nome">Nome do usuário</param>
        public UsuarioVO (int id, string nome)
        {
            // Both values are stored as given; a null name is kept as null.
            Id = id;
            Nome = nome;
        }
    }
}
