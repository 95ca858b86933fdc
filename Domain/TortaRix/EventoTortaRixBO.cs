namespace Domain.TortaRix
{
    /// <summary>Execução da sincronização de abastecimentos com o servidor TortaRix.</summary>
    public class EventoTortaRixBO : EventoDeIntegracaoBO
    {
    }
}
