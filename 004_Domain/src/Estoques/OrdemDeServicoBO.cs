namespace Domain.Estoques
{
    /// <summary>
    /// Ordem de serviço; as requisições de materiais feitas para ela não retiram nem devolvem
    /// material quando a ordem está "Cancelada" ou "Encerrada".
    /// </summary>
    public class OrdemDeServicoBO : BasicBO
    {
        public string Situacao { get; set; }
    }
}
