// Stand-in for System.ServiceModel.Web.WebFaultException<T>: Mono's System.ServiceModel.Web has no
// such type (only the reference assemblies declare it), so a method that throws it cannot even be
// compiled to native code under Mono. This file is compiled into the program itself (VeldeVik.csproj),
// where it takes the place of the reference assembly's type; Program.ErroHttp answers it with its
// HTTP status and the detail as the JSON body, as WCF does on .NET Framework.
using System.Net;

namespace System.ServiceModel.Web
{
    public class WebFaultException<T> : FaultException<T>
    {
        public HttpStatusCode StatusCode { get; }

        public WebFaultException(T detail, HttpStatusCode statusCode) : base(detail)
        {
            StatusCode = statusCode;
        }
    }
}
