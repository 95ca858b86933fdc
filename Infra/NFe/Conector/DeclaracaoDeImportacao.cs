/*
 * Holds one import declaration of an NF-e item as text fields, with its list of additions and its
 * import-tax values. Dates and amounts are kept as strings, so formatting and parsing are left to
 * the code that fills or reads it.
 */
using System.Collections.Generic;

namespace Infra.NFe.Conector
{
    /// <summary>Declaração de importação de um item da NF-e (grupo DI), com as adições e o imposto de importação.</summary>
    public class DeclaracaoDeImportacao
    {
        public string nDI { get; set; }
        public string dDI { get; set; }
        public string xLocDesemb { get; set; }
        public string UFDesemb { get; set; }
        public string dDesemb { get; set; }
        public string tpViaTransp { get; set; }
        public string vAFRMM { get; set; }
        public string tpIntermedio { get; set; }
        public string CNPJ { get; set; }
        public string UFTerceiro { get; set; }
        public string cExportador { get; set; }
        /// <summary>
        /// Both Adicoes and Imposto start created, never null on a new object, so callers can add
        /// to them directly.
        /// </summary>
        public List<Adicao> Adicoes { get; set; } = new List<Adicao>();
        public ImpostoDeImportacao Imposto { get; set; } = new ImpostoDeImportacao();

        public class Adicao
        {
            public string nAdicao { get; set; }
            public string nSeqAdic { get; set; }
            public string cFabricante { get; set; }
            public string vDescDI { get; set; }
            public string nDraw { get; set; }
        }

        public class ImpostoDeImportacao
        {
            public string vBC { get; set; }
            public string vDespAdu { get; set; }
            public string vII { get; set; }
            public string vIOF { get; set; }
        }
    }
}
