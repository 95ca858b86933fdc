using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Web;

namespace VeldeVik.localServices
{
    public static class HttpHelper
    {
        /// <summary>
        /// O IP do cliente: o primeiro de X-Forwarded-For, senão o endereço da requisição ASP.NET;
        /// sem ASP.NET (WCF hospedado pelo programa), o endereço remoto da mensagem WCF.
        /// </summary>
        public static string ObtemIpDoCliente(HttpRequest request)
        {
            if (request != null)
            {
                var encaminhado = request.Headers["X-Forwarded-For"];
                return string.IsNullOrWhiteSpace(encaminhado) ? request.UserHostAddress : encaminhado.Split(',').First().Trim();
            }
            var propriedades = OperationContext.Current?.IncomingMessageProperties;
            return propriedades != null && propriedades.TryGetValue(RemoteEndpointMessageProperty.Name, out var remoto) ? ((RemoteEndpointMessageProperty)remoto).Address : null;
        }
    }
}
