namespace Domain.ControleAgricola
{
    /// <summary>Colaborador (trabalhador) cujos apontamentos de mão de obra medem a produção.</summary>
    public class ColaboradorBO : BasicBO
    {
        public string Nome { get; set; }
    }
}
