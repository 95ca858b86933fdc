/*
 * Maps the protocol returned for a processed NF-e onto classes the XML serializer can read, with
 * every value as a string.
 */
using System.Xml.Serialization;

namespace Infra.NFe.Types.RetEnviNFe
{
    /// <summary>Protocolo de processamento de uma NF-e (protNFe).</summary>
    public class TProtNFe
    {
        public InfProt infProt { get; set; }

        /// <summary>
        /// Makes versao come from an XML attribute, while infProt and its fields map to child
        /// elements.
        /// </summary>
        [XmlAttribute]
        public string versao { get; set; }

        public class InfProt
        {
            public string tpAmb { get; set; }
            public string verAplic { get; set; }
            public string chNFe { get; set; }
            public string dhRecbto { get; set; }
            public string nProt { get; set; }
            public string digVal { get; set; }
            public string cStat { get; set; }
            public string xMotivo { get; set; }
        }
    }
}
