// Stand-in for the application server that KSoClrie talks to: it is not that server and keeps
// no database. It hosts the contract IKSoClrieWCF on netTcpBinding, one instance per session,
// and answers each operation from what it received, so a caller sees its input as the client
// shaped it. Start: mono KSoClrieServer.exe ADDRESS [IDLE_SECONDS]; it runs until its input ends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KSoClrieBD.ServiceReference;

namespace KSoClrieServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IKSoClrieWCF
    {
        /// <summary>Seconds a session may stay idle; 0 means no limit.</summary>
        static int IdleSeconds;

        String usuario;
        String empresa;
        DateTime ultimaLlamada = DateTime.Now;
        readonly List<String> proveedores = new List<String>();

        public static ServiceHost Start(String address, int idleSeconds)
        {
            IdleSeconds = idleSeconds;
            var host = new ServiceHost(typeof(Servidor));
            host.AddServiceEndpoint(typeof(IKSoClrieWCF), new NetTcpBinding(), address);
            host.Open();
            return host;
        }

        public static void Main(String[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("uso: KSoClrieServer.exe ADDRESS [IDLE_SECONDS]");
                Environment.Exit(2);
            }
            var host = Start(args[0], args.Length > 1 ? int.Parse(args[1]) : 0);
            Console.WriteLine("listo en " + args[0]);
            while (Console.ReadLine() != null) { }
            host.Abort();
        }

        static String Texto(object valor)
        {
            if (valor == null) return "null";
            var arreglo = valor as object[];
            if (arreglo != null) return "[" + String.Join(", ", arreglo.Select(Texto)) + "]";
            return valor is String ? "\"" + valor + "\"" : valor.ToString();
        }

        /// <summary>
        /// Prints the call, ends a session idle past the limit by aborting its channel, and, unless
        /// this is the login, refuses a session that has not logged in.
        /// </summary>
        void Recibe(String operacion, bool requiereLogin, params object[] recibido)
        {
            Console.WriteLine(operacion + " " + Texto(recibido));
            if (IdleSeconds > 0 && (DateTime.Now - ultimaLlamada).TotalSeconds > IdleSeconds)
            {
                Console.WriteLine(operacion + ": sesión inactiva, se cierra");
                OperationContext.Current.Channel.Abort();
                throw new CommunicationObjectAbortedException("sesión inactiva");
            }
            ultimaLlamada = DateTime.Now;
            if (requiereLogin && usuario == null)
                throw new FaultException(operacion + ": no hay un usuario conectado en la sesión");
        }

        void Proveedor(String nombre)
        {
            if (!proveedores.Contains(nombre)) proveedores.Add(nombre);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Recibe("AS_ApplyUpdates", true, ProviderName, Delta, MaxErrors, OwnerData);
            Proveedor(ProviderName);
            ErrorCount = 0;
            OwnerData = Texto(Delta);
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Recibe("AS_GetRecords", true, ProviderName, Count, Options, CommandText, Params, OwnerData);
            Proveedor(ProviderName);
            RecsOut = Params.Length;
            OwnerData = usuario;
            return Texto(new object[] { ProviderName, Count, Options, CommandText, Params });
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Recibe("AS_DataRequest", true, ProviderName, Data);
            Proveedor(ProviderName);
            return Texto(new object[] { ProviderName, Data });
        }

        public object AS_GetProviderNames()
        {
            Recibe("AS_GetProviderNames", true);
            return String.Join(";", proveedores);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Recibe("AS_GetParams", true, ProviderName, OwnerData);
            Proveedor(ProviderName);
            OwnerData = Texto(OwnerData);
            return Texto(new object[] { ProviderName, usuario });
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Recibe("AS_RowRequest", true, ProviderName, Row, RequestType, OwnerData);
            Proveedor(ProviderName);
            OwnerData = RequestType;
            return Texto(new object[] { ProviderName, Row, RequestType });
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Recibe("AS_Execute", true, ProviderName, CommandText, Params, OwnerData);
            Proveedor(ProviderName);
            Params = Texto(new object[] { CommandText, Params });
            OwnerData = ProviderName;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Recibe("ProgramLogin", false, pDataIN);
            pDataOUT = new object[0];
            if (pDataIN == null || pDataIN.Length == 0 || String.IsNullOrEmpty(pDataIN[0] as String))
            {
                pStError = "ProgramLogin: falta el usuario";
                return 1;
            }
            usuario = (String)pDataIN[0];
            pDataOUT = new object[] { usuario, OperationContext.Current.SessionId };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Recibe("Generic", true, pDataIN);
            pDataOUT = new object[] { usuario, empresa, Texto(pDataIN) };
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Recibe("BuscarFechaServidor", true);
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Recibe("ActualizarSalidas", true, pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Recibe("BuscarPathProgramaArreglo", true, pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Recibe("GenerarRMT", true, pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Recibe("AsignaEmpresa", true, pDataIN);
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Recibe("EjecutarSQL", true, pDataIN);
            pDataOUT = new object[0];
            if (pDataIN.Length == 0 || String.IsNullOrWhiteSpace(pDataIN[0] as String))
            {
                pStError = "EjecutarSQL: no se recibió una sentencia";
                return 1;
            }
            pStError = "";
            pDataOUT = new object[] { usuario, empresa, Texto(pDataIN) };
            return 0;
        }
    }
}
