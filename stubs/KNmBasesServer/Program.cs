// Stand-in for the application server, not the real one: it hosts IKNmBasesWCF with Mono's
// ServiceHost on net.tcp://127.0.0.1:<port>/KNmBasesWCF so that KNmBases has something to talk
// to. Every answer is computed from the call's arguments and the session's state, in memory.
namespace KNmBasesServer
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using System.Threading;

    using KNmBasesBD.ServiceReference;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KNmBasesService : IKNmBasesWCF
    {
        /// <summary>
        /// Records kept by provider name, shared by all sessions. Mono cannot send or receive an
        /// object[] where the contract declares object, so a record is the text of one Delta and
        /// a data packet is its records, one a line.
        /// </summary>
        private static readonly Dictionary<string, List<string>> Providers = new Dictionary<string, List<string>>();
        private string user;
        private object company;

        private void CheckLogin()
        {
            if (user == null)
                throw new FaultException("La sesión no ha hecho ProgramLogin.");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string u = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            string p = pDataIN.Length > 1 ? pDataIN[1] as string : null;
            if (string.IsNullOrEmpty(u) || string.IsNullOrEmpty(p))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave vacíos.";
                return 1;
            }
            user = u;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            lock (Providers)
            {
                if (!Providers.ContainsKey(ProviderName))
                    Providers[ProviderName] = new List<string>();
                Providers[ProviderName].Add(Convert.ToString(Delta));
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin();
            if (CommandText == null)
                throw new FaultException("Falta el texto del comando.");
            string[] records;
            lock (Providers)
            {
                List<string> kept;
                records = Providers.TryGetValue(ProviderName, out kept) ? kept.ToArray() : new string[0];
            }
            if (Count >= 0)
                records = records.Take(Count).ToArray();
            RecsOut = records.Length;
            return string.Join("\n", records);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return ProviderName + ": " + string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            lock (Providers)
                return string.Join(",", Providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            return ProviderName + " " + user;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            return ProviderName + ": " + Row + " " + RequestType;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            Params = ProviderName + ": " + CommandText + " " + Params;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            if (string.IsNullOrEmpty(pStCodProg))
                throw new FaultException("Falta el código del programa.");
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = new object[] { string.Join("/", pArrPrograma), pStParams, pStTipUsua, pStCodUsua };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            string sql = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(sql))
            {
                pDataOUT = new object[0];
                pStError = "Sentencia SQL vacía.";
                return 1;
            }
            pDataOUT = new object[] { sql, user, company };
            pStError = "";
            return 0;
        }
    }

    /// <summary>
    /// Sends each service error as a fault that the .NET client can match to its request.
    /// </summary>
    public class FaultBehavior : IServiceBehavior, IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            MessageFault mf = MessageFault.CreateFault(new FaultCode("Receiver"), new FaultReason(error.Message));
            fault = Message.CreateMessage(version, mf, "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(this);
        }

        public void Validate(ServiceDescription description, ServiceHostBase host)
        {
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            ServiceHost host = new ServiceHost(typeof(KNmBasesService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmBasesWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + args[0] + "/KNmBasesWCF");
            host.Description.Behaviors.Add(new FaultBehavior());
            host.Open();
            Console.WriteLine("KNmBasesServer listening on " + endpoint.Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
