// Stand-in for the KNmRticoWCF app server, which can't be had here. It serves the IKNmRticoWCF
// contract on net.tcp with a per-session login, keeps each provider's data packet in memory, and
// notes the login, the utility calls, the SQL and AS_Execute in Recibido, so that a caller can
// see that they arrived.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmRticoBD.ServiceReference;

namespace KNmRticoWCFHost
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmRticoWCF : IKNmRticoWCF
    {
        public static readonly List<string> Recibido = new List<string>();
        private static readonly Dictionary<string, object> Paquetes = new Dictionary<string, object>();
        private static readonly Dictionary<string, object> Parametros = new Dictionary<string, object>();

        private object usuario;

        public static ServiceHost Start(string port)
        {
            ServiceHost host = new ServiceHost(typeof(KNmRticoWCF));
            host.AddServiceEndpoint(typeof(IKNmRticoWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/IKNmRticoWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            ServiceHost host = Start(args.Length > 0 ? args[0] : "8523");
            Console.WriteLine("KNmRticoWCF en " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        private static void Anotar(string operacion, params object[] argumentos)
        {
            Recibido.Add(operacion + "(" + string.Join(", ", argumentos.Select(a =>
                a is object[] lista ? "[" + string.Join(", ", lista) + "]" : Convert.ToString(a))) + ")");
        }

        private void Sesion()
        {
            if (usuario == null)
                throw new FaultException("Sesion no iniciada");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Anotar("ProgramLogin", pDataIN);
            if (pDataIN.Length < 2 || string.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
            {
                pDataOUT = null;
                pStError = "Usuario o clave incorrectos";
                return 1;
            }
            usuario = pDataIN[0];
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Anotar("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua,
            string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            Anotar("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            Anotar("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            Anotar("EjecutarSQL", pDataIN);
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pDataOUT = null;
                pStError = "Sentencia SQL vacia";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            Paquetes[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,
            ref object[] Params, ref object OwnerData)
        {
            Sesion();
            Paquetes.TryGetValue(ProviderName, out object paquete);
            RecsOut = paquete == null ? 0 : 1;
            return paquete;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return Data[0];
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return string.Join(";", Paquetes.Where(p => p.Value != null).Select(p => p.Key));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            Parametros.TryGetValue(ProviderName, out object parametros);
            return parametros;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            Anotar("AS_Execute", ProviderName, CommandText, Params);
            Parametros[ProviderName] = Params;
        }
    }
}
