namespace Domain.Estoques
{
    public class LocalDeArmazenagemBO : BasicBO
    {
        public string Nome { get; set; }
    }
}
