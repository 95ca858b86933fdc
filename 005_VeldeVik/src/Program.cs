using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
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
        public static readonly Type[] Servicos =
        {
            typeof(EstoquesAPIService),
            typeof(ImobilizadoAPIService),
            typeof(IrpfAPIService),
            typeof(FrotaAPIService),
            typeof(PackingAPIService),
            typeof(VendasAPIService),
            typeof(ControleAgricolaAPIService),
            typeof(MobileAPIService),
            typeof(GraosService),
        };

        public static void Main(string[] args)
        {
            var parametros = AppDataContext.Parameters;
            var hosts = AbreServicos(parametros.EnderecoBase);
            var periodo = TimeSpan.FromMinutes(parametros.MinutosEntreSincronizacoes);
            SincronizacaoTortaRixService.Schedule(periodo, periodo);
            foreach (var host in hosts)
                Console.WriteLine(host.BaseAddresses[0]);
            Console.WriteLine("Serviços abertos.");
            Thread.Sleep(Timeout.Infinite);
        }

        public static List<ServiceHost> AbreServicos(string enderecoBase)
        {
            var hosts = new List<ServiceHost>();
            foreach (var servico in Servicos)
            {
                var endereco = new Uri(enderecoBase + servico.Name + ".svc");
                var contrato = servico.GetInterfaces().First(i => i.IsDefined(typeof(ServiceContractAttribute), false));
                var isRest = contrato.GetMethods().Any(m => m.IsDefined(typeof(WebInvokeAttribute), false) || m.IsDefined(typeof(WebGetAttribute), false));
                ServiceHost host;
                if (isRest)
                {
                    host = new WebServiceHost(servico, endereco);
                    var binding = new WebHttpBinding { ContentTypeMapper = new MapeadorDeConteudoBruto(), MaxReceivedMessageSize = int.MaxValue };
                    host.AddServiceEndpoint(contrato, binding, "").Behaviors.Add(new WebHttpBehavior());
                }
                else
                {
                    host = new ServiceHost(servico, endereco);
                    host.AddServiceEndpoint(contrato, new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue }, "");
                    host.Description.Behaviors.Add(new ServiceMetadataBehavior { HttpGetEnabled = true });
                }
                host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
                host.Open();
                hosts.Add(host);
            }
            return hosts;
        }

        /// <summary>Entrega o corpo das requisições como está, para os parâmetros Stream.</summary>
        public class MapeadorDeConteudoBruto : WebContentTypeMapper
        {
            public override WebContentFormat GetMessageFormatForContentType(string contentType)
            {
                return WebContentFormat.Raw;
            }
        }
    }
}
