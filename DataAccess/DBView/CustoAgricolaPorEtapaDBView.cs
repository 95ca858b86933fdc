namespace DataAccess.DBView
{
    /// <summary>Custo de um insumo aplicado numa lavoura por uma operação (etapa) de ordem de serviço.</summary>
    public class CustoAgricolaPorEtapaDBView
    {
        public string AnoAgricola { get; set; }
        public string Safra { get; set; }
        public string Cultura { get; set; }
        public string Variedade { get; set; }
        public string Fazenda { get; set; }
        public string Talhao { get; set; }
        public decimal Area { get; set; }
        public string Etapa { get; set; }
        public string Operacao { get; set; }
        public string Classificacao { get; set; }
        public string Conta { get; set; }
        public string Insumo { get; set; }
        public decimal Valor { get; set; }
    }
}
