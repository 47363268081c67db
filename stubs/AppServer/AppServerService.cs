// Stand-in for the application server, which is not part of this project: it hosts
// IAppServerService over net.tcp so that the proxy's calls have something to reach. Every answer
// comes from the request or from what earlier requests stored.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using AppServerBridge.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        private static string g_user;
        private static string g_password;
        private static readonly Dictionary<string, List<byte[]>> packets = new Dictionary<string, List<byte[]>>();
        private static readonly Dictionary<string, int> statements = new Dictionary<string, int>();
        private static readonly List<IContextChannel> sessions = new List<IContextChannel>();

        /// <summary>
        /// When set, the next packet or statement is stored and then the session is dropped before
        /// the answer goes out, as when the answer is lost on its way.
        /// </summary>
        public static bool DropNextAnswer;

        private string user;
        private string company;
        private int commands;

        public static ServiceHost Start(int port, string user, string password)
        {
            g_user = user;
            g_password = password;
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/");
            host.Open();
            return host;
        }

        /// <summary>
        /// Drops every open session, as a network failure would.
        /// </summary>
        public static void AbortSessions()
        {
            lock (sessions)
            {
                foreach (IContextChannel channel in sessions) channel.Abort();
                sessions.Clear();
            }
        }

        private void Serve(string call, bool needsLogin = true)
        {
            Console.WriteLine(call + " (user " + user + ")");
            lock (sessions)
            {
                if (!sessions.Contains(OperationContext.Current.Channel)) sessions.Add(OperationContext.Current.Channel);
            }
            if (needsLogin && user == null) throw new FaultException("The session has not logged in");
        }

        private static void Answer()
        {
            if (!DropNextAnswer) return;
            DropNextAnswer = false;
            OperationContext.Current.Channel.Abort();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Serve("ProgramLogin", false);
            if (pDataIN.Length == 2 && g_user.Equals(pDataIN[0]) && g_password.Equals(pDataIN[1]))
            {
                user = g_user;
                pDataOUT = new object[] { user };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "The user or password is wrong";
            return 1;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Serve("AsignaEmpresa");
            company = (string)pDataIN[0];
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Serve("AS_ApplyUpdates " + ProviderName);
            lock (packets)
            {
                if (!packets.ContainsKey(ProviderName)) packets[ProviderName] = new List<byte[]>();
                packets[ProviderName].Add((byte[])Delta);
            }
            Answer();
            ErrorCount = 0;
            return null;
        }

        private static List<byte[]> Packets(string ProviderName)
        {
            lock (packets)
            {
                List<byte[]> kept;
                return packets.TryGetValue(ProviderName, out kept) ? new List<byte[]>(kept) : new List<byte[]>();
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Serve("AS_GetRecords " + ProviderName);
            List<byte[]> kept = Packets(ProviderName);
            if (Count != -1) kept = kept.Take(Count).ToList();
            RecsOut = kept.Count;
            OwnerData = (CommandText ?? "(null)") + ":" + Params.Length;
            return kept.SelectMany(packet => packet).ToArray();
        }

        public object AS_GetProviderNames()
        {
            Serve("AS_GetProviderNames");
            lock (packets) return string.Join(",", packets.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Serve("AS_GetParams " + ProviderName);
            return Packets(ProviderName).Count;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Serve("AS_DataRequest " + ProviderName);
            return Data.Length;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Serve("AS_RowRequest " + ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Serve("AS_Execute " + ProviderName);
            if (string.IsNullOrEmpty(CommandText)) throw new FaultException("The command is empty");
            OwnerData = ++commands;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Serve("Generic");
            pDataOUT = pDataIN.Reverse().ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Serve("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Serve("ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Serve("BuscarPathProgramaArreglo");
            pDataOUT = pArrPrograma.Select(program => (object)(company + "/" + program + "/" + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Serve("GenerarRMT");
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Serve("EjecutarSQL");
            string statement = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(statement))
            {
                pDataOUT = new object[0];
                pStError = "The SQL statement is missing";
                return 1;
            }
            int times;
            lock (statements)
            {
                statements.TryGetValue(statement, out times);
                statements[statement] = ++times;
            }
            Answer();
            pDataOUT = new object[] { statement, times };
            pStError = "";
            return 0;
        }

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("Stand-in application server listening on net.tcp://localhost:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
