using System.Xml.Serialization;

namespace Infra.NFe.Types.RetEnviNFe
{
    /// <summary>Retorno do envio do lote de NF-e (retEnviNFe); Item é o protocolo (protNFe) no envio síncrono.</summary>
    [XmlRoot("retEnviNFe", Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TRetEnviNFe
    {
        public string tpAmb { get; set; }
        public string verAplic { get; set; }
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public string cUF { get; set; }
        public string dhRecbto { get; set; }

        [XmlElement("protNFe", typeof(TProtNFe))]
        public object Item { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }
}
