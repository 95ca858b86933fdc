namespace Domain.Administracao
{
    /// <summary>Funcionalidade que um perfil pode usar; IsMobile marca as do aplicativo móvel.</summary>
    public class PermissaoPorFuncionalidadeBO : BasicBO
    {
        public int IdPerfil { get; set; }
        public int IdFuncionalidade { get; set; }
        public bool IsMobile { get; set; }
    }
}
