using System.IO;
using System.Xml.Serialization;
using Infra.NFe.Types.RetEnviNFe;

namespace Infra.NFe.Services
{
    /// <summary>Converte o XML do retorno do envio (retEnviNFe) no tipo TRetEnviNFe.</summary>
    public static class RetEnviNFeDeserializer
    {
        public static TRetEnviNFe Deserialize(string xml)
        {
            using (var leitor = new StringReader(xml))
                return (TRetEnviNFe)new XmlSerializer(typeof(TRetEnviNFe)).Deserialize(leitor);
        }
    }
}
