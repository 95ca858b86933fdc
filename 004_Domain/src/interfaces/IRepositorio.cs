namespace Domain.interfaces
{
    /// <summary>
    /// Unidade de trabalho que os objetos de negócio recebem de quem os carregou.
    /// </summary>
    public interface IRepositorio
    {
        void SubmitChanges();
    }
}
