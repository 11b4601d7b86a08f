// Stand-in for the application server: a plain host of the real IKFdPargeWCF contract so that
// KFdParge has something to call. It keeps no data: each reply is made from its request, and it
// prints one line per call. Usage: KFdPargeWCF.exe PORT PROVIDER...
using KFdPargeBD.ServiceReference;
using System;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;

namespace KFdPargeWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KFdPargeService : IKFdPargeWCF
    {
        static string[] providers = new string[0];
        string user;

        static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("KFdPargeWCF listening on net.tcp://localhost:" + args[0] + "/IKFdPargeWCF, providers: " + string.Join(",", providers));
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Start(int port, params string[] providerNames)
        {
            providers = providerNames;
            ServiceHost host = new ServiceHost(typeof(KFdPargeService));
            host.AddServiceEndpoint(typeof(IKFdPargeWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKFdPargeWCF");
            host.Open();
            return host;
        }

        static string Show(object value)
        {
            if (value is object[] items) return "[" + string.Join(", ", items.Select(Show)) + "]";
            if (value is byte[] bytes) return Encoding.UTF8.GetString(bytes);
            if (value is string text) return "\"" + text + "\"";
            return Convert.ToString(value);
        }

        /// <summary>Prints the call, refuses it before login, and gives back its text.</summary>
        string Call(string operation, params object[] args)
        {
            string text = operation + "(" + string.Join(", ", args.Select(Show)) + ")";
            Console.WriteLine((user ?? "-") + ": " + text);
            if (user == null) throw new FaultException(operation + ": la sesión no ha iniciado con ProgramLogin");
            return text;
        }

        string Provider(string operation, string providerName, params object[] args)
        {
            string text = Call(operation, new object[] { providerName }.Concat(args).ToArray());
            if (!providers.Contains(providerName)) throw new FaultException("Proveedor desconocido: " + providerName);
            return text;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = Convert.ToString(pDataIN.ElementAtOrDefault(0)), password = Convert.ToString(pDataIN.ElementAtOrDefault(1));
            Console.WriteLine((user ?? "-") + ": ProgramLogin(" + name + ")");
            pDataOUT = null;
            if (name == "" || password == "")
            {
                pStError = "Usuario y contraseña son obligatorios";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { name };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
            if (string.IsNullOrEmpty(pStCodProg)) throw new FaultException("ActualizarSalidas: falta el código del programa");
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", (object)pDataIN);
            pDataOUT = pDataIN;
            if (Convert.ToString(pDataIN.ElementAtOrDefault(0)) == "")
            {
                pStError = "EjecutarSQL: el texto SQL está vacío";
                return 1;
            }
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Provider("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RecsOut = Params.Length;
            return Encoding.UTF8.GetBytes(Provider("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Provider("AS_DataRequest", ProviderName, (object)Data);
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            return string.Join(",", providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Provider("AS_GetParams", ProviderName, OwnerData);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Provider("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = Provider("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }
    }
}
