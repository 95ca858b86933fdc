namespace Domain.Nuntec
{
    /// <summary>Execução da sincronização de abastecimentos com o servidor Nuntec.</summary>
    public class EventoNuntecBO : EventoDeIntegracaoBO
    {
    }
}
