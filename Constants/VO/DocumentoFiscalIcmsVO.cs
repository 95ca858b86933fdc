/*
 * Fiscal document models as code and description pairs.
 */
using System.Collections.Generic;

namespace Constants.VO
{
    /// <summary>Modelo de documento fiscal (tabela 4.1.1 do SPED).</summary>
    public class DocumentoFiscalIcmsVO
    {
        public string Codigo { get; private set; }
        public string Descricao { get; private set; }

        private DocumentoFiscalIcmsVO(string codigo, string descricao)
        {
            Codigo = codigo;
            Descricao = descricao;
        }

        /// <summary>
        /// Creates new instances on every call, so results from two calls are different objects and
        /// must be compared by Codigo. The EFD export accepts only 01, 1B, 04, 55 and 65 of these
        /// in block C.
        /// </summary>
        public static IEnumerable<DocumentoFiscalIcmsVO> Documentos()
        {
            return new List<DocumentoFiscalIcmsVO>
            {
                new DocumentoFiscalIcmsVO("01", "Nota Fiscal"),
                new DocumentoFiscalIcmsVO("1B", "Nota Fiscal Avulsa"),
                new DocumentoFiscalIcmsVO("04", "Nota Fiscal de Produtor"),
                new DocumentoFiscalIcmsVO("06", "Nota Fiscal/Conta de Energia Elétrica"),
                new DocumentoFiscalIcmsVO("2D", "Cupom Fiscal"),
                new DocumentoFiscalIcmsVO("55", "Nota Fiscal Eletrônica"),
                new DocumentoFiscalIcmsVO("57", "Conhecimento de Transporte Eletrônico"),
                new DocumentoFiscalIcmsVO("59", "Cupom Fiscal Eletrônico SAT"),
                new DocumentoFiscalIcmsVO("65", "Nota Fiscal de Consumidor Eletrônica")
            };
        }
    }
}
