/*
 * Runs a KSoClrie client from the command line against the server at ADDRESS, using the
 * NetTcpBinding_IKSoClrieWCF endpoint, and prints each result with Texto. It logs in with USER and
 * PASSWORD, sets COMPANY, calls each provider operation and then the other operations once, and
 * disposes the client. A nonzero login result stops the run: the error is printed, the client is
 * disposed and the exit code is 1. Too few arguments give exit code 2; a full run gives 0.
 */
using System;
using System.Linq;
using KSoClrieBD;

namespace KSoClrieExample
{
    /// <summary>
    /// Plays the COM client's part: creates KSoClrie, logs in and calls each operation once.
    /// Uso: KSoClrieExample.exe ADDRESS USER PASSWORD COMPANY
    /// </summary>
    class Program
    {
        /// <summary>
        /// Nulls print as "null" and object arrays print recursively in brackets; for example, new
        /// Object[] { "a", 1, DBNull.Value } prints as ["a", 1, DBNull].
        /// </summary>
        static String Texto(Object valor)
        {
            if (valor == null) return "null";
            var arreglo = valor as Object[];
            if (arreglo != null) return "[" + String.Join(", ", arreglo.Select(Texto)) + "]";
            return valor is DBNull ? "DBNull" : valor is String ? "\"" + valor + "\"" : valor.ToString();
        }

        static int Main(String[] args)
        {
            // Only the first four arguments are read, so any extra arguments are ignored.
            if (args.Length < 4)
            {
                Console.Error.WriteLine("uso: KSoClrieExample.exe ADDRESS USER PASSWORD COMPANY");
                return 2;
            }
            var kso = new KSoClrie();
            kso.Set_Appserver("NetTcpBinding_IKSoClrieWCF", args[0]);

            // ownerData starts as "owner" and goes by ref through every AS_ call, so each call
            // sends whatever the previous call left in it.
            Object dataOut, ownerData = "owner", pars;
            String error;
            int resultado = kso.ProgramLogin(new Object[] { args[1], args[2] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + resultado + " " + Texto(dataOut) + " " + Texto(error));
            if (resultado != 0)
            {
                Console.Error.WriteLine(error);
                kso.Dispose();
                return 1;
            }
            kso.AsignaEmpresa(new Object[] { args[3] });
            Console.WriteLine("AsignaEmpresa: " + args[3]);

            int recsOut, errorCount;
            // The tests show that the client sends DBNull Params as an array holding one empty
            // string.
            pars = DBNull.Value;
            Object registros = kso.AS_GetRecords("Empleados", 10, out recsOut, 0, "select * from empleados", ref pars, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + Texto(registros) + " RecsOut=" + recsOut + " Params=" + Texto(pars) + " OwnerData=" + Texto(ownerData));
            Console.WriteLine("AS_GetParams: " + Texto(kso.AS_GetParams("Empleados", ref ownerData)) + " OwnerData=" + Texto(ownerData));
            Console.WriteLine("AS_RowRequest: " + Texto(kso.AS_RowRequest("Empleados", args[1], 1, ref ownerData)) + " OwnerData=" + Texto(ownerData));
            Console.WriteLine("AS_DataRequest: " + Texto(kso.AS_DataRequest("Empresas", new Object[] { args[3] })));
            Object aplicado = kso.AS_ApplyUpdates("Empleados", args[1] + ";" + args[3], 0, out errorCount, ref ownerData);
            Console.WriteLine("AS_ApplyUpdates: " + Texto(aplicado) + " ErrorCount=" + errorCount + " OwnerData=" + Texto(ownerData));
            // pars is reused here as a plain string, and AS_Execute hands it back changed through
            // ref.
            pars = args[3];
            kso.AS_Execute("Empleados", "update empleados set empresa = ?", ref pars, ref ownerData);
            Console.WriteLine("AS_Execute: Params=" + Texto(pars) + " OwnerData=" + Texto(ownerData));
            Console.WriteLine("AS_GetProviderNames: " + Texto(kso.AS_GetProviderNames()));

            // dataOut is reused, which overwrites the login data printed earlier.
            resultado = kso.Generic(new Object[] { args[1], args[3] }, out dataOut);
            Console.WriteLine("Generic: " + resultado + " " + Texto(dataOut));
            Console.WriteLine("BuscarFechaServidor: " + kso.BuscarFechaServidor());
            kso.ActualizarSalidas(args[1]);
            Console.WriteLine("ActualizarSalidas: " + args[1]);
            // The arguments are the program list, a parameter string (the company), a user type
            // and a user code; dataOut receives one entry per program.
            kso.BuscarPathProgramaArreglo(new Object[] { "nomina", "personal" }, args[3], "A", args[1], out dataOut);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(dataOut));
            Console.WriteLine("GenerarRMT: " + kso.GenerarRMT(new Object[] { args[1], args[3] }));
            resultado = kso.EjecutarSQL(new Object[] { "select nombre from empresas where codigo = ?", args[3] }, out dataOut, out error);
            Console.WriteLine("EjecutarSQL: " + resultado + " " + Texto(dataOut) + " " + Texto(error));

            // The tests show that any call after Dispose fails with a COMException naming
            // ObjectDisposedException.
            kso.Dispose();
            Console.WriteLine("Dispose");
            return 0;
        }
    }
}
