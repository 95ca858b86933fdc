/*
 * Hosts every type in Servicos as a WCF service, then keeps the process alive while a periodic
 * synchronization runs. AbreServicos looks at each contract's attributes to pick a REST host
 * (WebServiceHost with WebHttpBinding) or a SOAP host (BasicHttpBinding). On REST endpoints,
 * MapeadorDeConteudoBruto makes every request body arrive as raw bytes. CorpoJsonTipado then wraps
 * the formatter of operations with typed parameters in FormatadorJson, which turns those bytes
 * back into JSON. It also installs ErroHttp, so a WebFaultException<string> becomes an HTTP status
 * with a JSON text body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;
using System.ServiceModel.Web;
using System.Threading;
using DataAccess.Context;
using VeldeVik.scheduled;
using VeldeVik.services;

namespace VeldeVik
{
    /// <summary>
    /// Início do programa: abre um host por serviço em {EnderecoBase}{Serviço}.svc.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Hosts open and print their addresses in this order. Each type's Name becomes its .svc
        /// segment, so renaming a class changes its URL.
        /// </summary>
        public static readonly Type[] Servicos =
        {
            typeof(EstoquesAPIService),
            typeof(ImobilizadoAPIService),
            typeof(IrpfAPIService),
            typeof(FrotaAPIService),
            typeof(PackingAPIService),
            typeof(VendasAPIService),
            typeof(ControleAgricolaAPIService),
            typeof(IntegracaoAPIService),
            typeof(MobileAPIService),
            typeof(GraosService),
        };

        public static void Main(string[] args)
        {
            // EnderecoBase prefixes every service address, and MinutosEntreSincronizacoes sets the
            // period; for example, 30 gives a 30-minute TimeSpan.
            var parametros = AppDataContext.Parameters;
            var hosts = AbreServicos(parametros.EnderecoBase);
            var periodo = TimeSpan.FromMinutes(parametros.MinutosEntreSincronizacoes);
            // The same period is passed for both Schedule arguments. Scheduling happens only after
            // every host has opened.
            SincronizacaoTortaRixService.Schedule(periodo, periodo);
            foreach (var host in hosts)
                Console.WriteLine(host.BaseAddresses[0]);
            Console.WriteLine("Serviços abertos.");
            // The hosts serve requests on WCF's own threads. Parking the main thread forever keeps
            // the process alive, and no host is ever closed.
            Thread.Sleep(Timeout.Infinite);
        }

        public static List<ServiceHost> AbreServicos(string enderecoBase)
        {
            var hosts = new List<ServiceHost>();
            foreach (var servico in Servicos)
            {
                // This is plain concatenation: a base ending in "api/" gives
                // "api/FrotaAPIService.svc", while a base without the trailing slash would glue
                // the name onto its last segment.
                var endereco = new Uri(enderecoBase + servico.Name + ".svc");
                // Only interfaces that carry [ServiceContract] directly count. First throws
                // InvalidOperationException when there is none, which aborts startup.
                var contrato = servico.GetInterfaces().First(i => i.IsDefined(typeof(ServiceContractAttribute), false));
                // A single method marked WebInvoke or WebGet makes the whole contract REST; a
                // contract with neither is served as SOAP.
                var isRest = contrato.GetMethods().Any(m => m.IsDefined(typeof(WebInvokeAttribute), false) || m.IsDefined(typeof(WebGetAttribute), false));
                ServiceHost host;
                if (isRest)
                {
                    host = new WebServiceHost(servico, endereco);
                    // int.MaxValue lifts WCF's default 65536-byte receive limit.
                    var binding = new WebHttpBinding { ContentTypeMapper = new MapeadorDeConteudoBruto(), MaxReceivedMessageSize = int.MaxValue };
                    var endpoint = host.AddServiceEndpoint(contrato, binding, "");
                    // CorpoJsonTipado is added after WebHttpBehavior, so its dispatch step runs
                    // later and wraps the formatter that WebHttpBehavior has already installed.
                    endpoint.Behaviors.Add(new WebHttpBehavior());
                    endpoint.Behaviors.Add(new CorpoJsonTipado());
                }
                else
                {
                    host = new ServiceHost(servico, endereco);
                    host.AddServiceEndpoint(contrato, new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue }, "");
                    host.Description.Behaviors.Add(new ServiceMetadataBehavior { HttpGetEnabled = true });
                }
                host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
                // Hosts open one at a time. If one Open throws, the hosts already opened stay
                // open, but the list never reaches Main.
                host.Open();
                hosts.Add(host);
            }
            return hosts;
        }

        /// <summary>Entrega o corpo das requisições como está, para os parâmetros Stream.</summary>
        public class MapeadorDeConteudoBruto : WebContentTypeMapper
        {
            /// <summary>
            /// Every content type, including application/json and a missing one, maps to Raw, so
            /// operations receive the body bytes unparsed.
            /// </summary>
            public override WebContentFormat GetMessageFormatForContentType(string contentType)
            {
                return WebContentFormat.Raw;
            }
        }
    
        /// <summary>
        /// O mapeador entrega todo corpo como bruto; nas operações cujo corpo é um objeto (não Stream),
        /// este comportamento relê os bytes como JSON antes do formatador do WCF.
        /// </summary>
        public class CorpoJsonTipado : IEndpointBehavior
        {
            /// <summary>
            /// An operation is rewrapped when any of its parameters is not a string, a Stream or a
            /// primitive. So a DTO, decimal or DateTime parameter qualifies, while a (string,
            /// Stream) operation keeps the formatter it already has.
            /// </summary>
            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
                foreach (var operacao in endpoint.Contract.Operations)
                    if (operacao.SyncMethod.GetParameters().Any(p => p.ParameterType != typeof(string) && p.ParameterType != typeof(Stream) && !p.ParameterType.IsPrimitive))
                    {
                        var despacho = endpointDispatcher.DispatchRuntime.Operations[operacao.Name];
                        despacho.Formatter = new FormatadorJson(despacho.Formatter);
                    }
                // Added once per endpoint, so it covers every operation on that endpoint, whether
                // wrapped or not.
                endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new ErroHttp());
            }

            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
            {
            }

            public void Validate(ServiceEndpoint endpoint)
            {
            }
        }

        /// <summary>Responde a WebFaultException&lt;string&gt; com o seu status HTTP e o texto como corpo JSON.</summary>
        public class ErroHttp : IErrorHandler
        {
            public bool HandleError(Exception error)
            {
                // Returning true marks a WebFaultException<string> as handled, so WCF does not
                // abort the session for it; every other exception returns false.
                return error is WebFaultException<string>;
            }

            public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
            {
                if (!(error is WebFaultException<string> erro))
                    return;
                // Detail is serialized as a JSON string. For example, Detail "Sessão inválida"
                // with StatusCode 400 gives status 400 and that text quoted as the body. The Json
                // body-format property makes the web encoder write JSON rather than XML.
                fault = Message.CreateMessage(version, null, erro.Detail, new DataContractJsonSerializer(typeof(string)));
                fault.Properties[WebBodyFormatMessageProperty.Name] = new WebBodyFormatMessageProperty(WebContentFormat.Json);
                var resposta = new HttpResponseMessageProperty { StatusCode = erro.StatusCode };
                resposta.Headers[System.Net.HttpResponseHeader.ContentType] = "application/json; charset=utf-8";
                fault.Properties[HttpResponseMessageProperty.Name] = resposta;
            }
        }

        public class FormatadorJson : IDispatchMessageFormatter
        {
            private readonly IDispatchMessageFormatter formatador;

            public FormatadorJson(IDispatchMessageFormatter formatador)
            {
                this.formatador = formatador;
            }

            public void DeserializeRequest(Message message, object[] parameters)
            {
                if (!message.IsEmpty)
                {
                    // No Mono a mensagem bruta guarda o corpo num Stream (propriedade Stream do seu tipo interno);
                    // no .NET o corpo bruto vem como um elemento Binary em base64.
                    byte[] bytes;
                    if (message.GetType().GetProperty("Stream")?.GetValue(message) is Stream bruto)
                    {
                        var corpo = new MemoryStream();
                        bruto.CopyTo(corpo);
                        bytes = corpo.ToArray();
                    }
                    else
                        bytes = message.GetReaderAtBodyContents().ReadElementContentAsBase64();
                    // The reader exposes the JSON as an XML infoset under a root element, and Max
                    // quotas remove its size limits. MoveToContent places it on that root so the
                    // new message body starts there.
                    var leitorJson = JsonReaderWriterFactory.CreateJsonReader(bytes, XmlDictionaryReaderQuotas.Max);
                    leitorJson.MoveToContent();
                    var json = Message.CreateMessage(message.Version, null, leitorJson);
                    // Headers and properties are copied so the inner formatter still finds the
                    // UriTemplate match results and HTTP request data it needs for path
                    // parameters.
                    json.Headers.CopyHeadersFrom(message);
                    json.Properties.CopyProperties(message.Properties);
                    // This must come after CopyProperties, which copied over the Raw marker.
                    // Replacing it with Json makes the inner formatter read the body as JSON.
                    json.Properties[WebBodyFormatMessageProperty.Name] = new WebBodyFormatMessageProperty(WebContentFormat.Json);
                    message = json;
                }
                formatador.DeserializeRequest(message, parameters);
            }

            public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
            {
                return formatador.SerializeReply(messageVersion, parameters, result);
            }
        }
    }
}
