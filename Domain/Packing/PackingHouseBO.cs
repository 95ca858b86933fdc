namespace Domain.Packing
{
    /// <summary>
    /// Packing house: o seu estoque (uva, embalagens e produto embalado) fica no local de
    /// armazenagem dele; a conta de contrapartida é creditada no recebimento de matéria prima.
    /// </summary>
    public class PackingHouseBO : BasicBO
    {
        public string Nome { get; set; }
        public int IdLocalDeArmazenagem { get; set; }
        public int? IdContaContabilDeContrapartida { get; set; }
    }
}
