namespace Domain.ControleAgricola
{
    /// <summary>
    /// Operação agrícola (plantio, pulverização, adubação...) que uma ordem de serviço executa, com a
    /// conta contábil de custo em que se apropriam os insumos, o combustível e os serviços da ordem.
    /// </summary>
    public class OperacaoAgricolaBO : BasicBO
    {
        public string Nome { get; set; }
        public int? IdContaContabil { get; set; }

        /// <summary>Etapa do ciclo da lavoura (preparo do solo, plantio, tratos culturais, colheita).</summary>
        public string Etapa { get; set; }
    }
}
