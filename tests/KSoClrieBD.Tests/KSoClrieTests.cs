/*
 * Each test hosts Servidor on a free loopback port through Direccion and builds a KSoClrie through
 * Cliente or Conectado, which call Set_Appserver and then ProgramLogin. The server echoes what it
 * receives, so the assertions show how the client shapes values going out and coming back. Every
 * started host is kept in hosts and aborted in Dispose, which xUnit calls after each test because
 * it creates a new instance per test. The first region checks one operation each. The second
 * checks input normalization, how server faults and cast errors reach the caller, and what happens
 * after the server's idle limit.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KSoClrieBD;
using KSoClrieServer;
using Xunit;

namespace KSoClrieBD.Tests
{
    /// <summary>
    /// Runs KSoClrie as a COM client would, with the endpoint of src/App.config, against the
    /// stand-in application server hosted on a free loopback port.
    /// </summary>
    public class KSoClrieTests : IDisposable
    {
        const String Endpoint = "NetTcpBinding_IKSoClrieWCF";
        /// <summary>
        /// This is the exact COMException message expected from Generic and AS_DataRequest once the
        /// idle limit has passed: the exception type name followed directly by its text.
        /// </summary>
        const String Inactividad = "System.TimeoutExceptionEl tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        readonly List<ServiceHost> hosts = new List<ServiceHost>();

        /// <summary>
        /// Listening on port 0 lets the OS pick a free port, which is read and then released before
        /// Servidor opens on it; idleSeconds 0 means the host sets no idle limit.
        /// </summary>
        String Direccion(int idleSeconds = 0)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            String address = "net.tcp://127.0.0.1:" + port + "/KSoClrieWCF";
            hosts.Add(Servidor.Start(address, idleSeconds));
            return address;
        }

        /// <summary>
        /// The login result is returned rather than asserted, so tests can build a client whose
        /// login was refused (an empty user) and check what happens afterwards.
        /// </summary>
        static KSoClrie Cliente(String address, String usuario, out int resultado, out Object dataOut, out String error)
        {
            var kso = new KSoClrie();
            kso.Set_Appserver(Endpoint, address);
            resultado = kso.ProgramLogin(new Object[] { usuario, "clave" }, out dataOut, out error);
            return kso;
        }

        /// <summary>
        /// With no address a new host is started; passing an address lets several clients share one
        /// host, as the idle tests need.
        /// </summary>
        KSoClrie Conectado(String address = null)
        {
            int resultado;
            Object dataOut;
            String error;
            var kso = Cliente(address ?? Direccion(), "ana", out resultado, out dataOut, out error);
            Assert.Equal(0, resultado);
            return kso;
        }

        /// <summary>
        /// This reads the client's private field "com" by reflection, so the idle test depends on
        /// that field's name and on it holding the channel.
        /// </summary>
        static IClientChannel Canal(KSoClrie kso)
        {
            return (IClientChannel)typeof(KSoClrie).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kso);
        }

        /// <summary>
        /// Abort ends each host at once instead of waiting for client sessions that are still open.
        /// </summary>
        public void Dispose()
        {
            foreach (var host in hosts)
                host.Abort();
        }

        #region Un test por operación

        [Fact]
        public void ProgramLogin_ConectaYDevuelveLosDatosDeLaSesion()
        {
            int resultado;
            Object dataOut;
            String error;
            // The server returns the user first in dataOut, then the session id.
            Cliente(Direccion(), "ana", out resultado, out dataOut, out error);
            Assert.Equal(0, resultado);
            Assert.Equal("ana", ((Object[])dataOut)[0]);
            Assert.Equal("", error);
        }

        [Fact]
        public void ProgramLogin_RechazadoDevuelveUnoYElError()
        {
            int resultado;
            Object dataOut;
            String error;
            // An empty user makes the server return 1 and its message, and the client passes both
            // through unchanged.
            Cliente(Direccion(), "", out resultado, out dataOut, out error);
            Assert.Equal(1, resultado);
            Assert.Equal("ProgramLogin: falta el usuario", error);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            var kso = Conectado();
            kso.Dispose();
            // After Dispose the client reports the closed channel as a COMException whose message
            // names ObjectDisposedException.
            var ex = Assert.Throws<COMException>(() => kso.GenerarRMT(new Object[] { "a" }));
            Assert.Contains("ObjectDisposedException", ex.Message);
        }

        [Fact]
        public void AS_GetProviderNames_DevuelveLosProveedoresUsados()
        {
            var kso = Conectado();
            Object ownerData = "o";
            kso.AS_GetParams("Empleados", ref ownerData);
            kso.AS_DataRequest("Empresas", new Object[] { 1 });
            // Provider names build up per session in order of first use and are joined with ";";
            // AS_GetProviderNames does not add a name of its own.
            Assert.Equal("Empleados;Empresas", kso.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams_DevuelveParametrosYOwnerData()
        {
            Object ownerData = "o";
            Assert.Equal("[\"Empleados\", \"ana\"]", Conectado().AS_GetParams("Empleados", ref ownerData));
            // ownerData comes back as the server's quoted text of what it received, so "o" becomes
            // "\"o\"".
            Assert.Equal("\"o\"", ownerData);
        }

        [Fact]
        public void AS_GetRecords_DevuelveRegistrosYVaciaParams()
        {
            int recsOut;
            Object pars = new Object[] { 1, "b" }, ownerData = "o";
            Object registros = Conectado().AS_GetRecords("Empleados", 10, out recsOut, 3, "select 1", ref pars, ref ownerData);
            // RecsOut is the length of Params (2 here); the server leaves Params as it is, yet
            // pars comes back as "", so the client itself empties it.
            Assert.Equal("[\"Empleados\", 10, 3, \"select 1\", [1, \"b\"]]", registros);
            Assert.Equal(2, recsOut);
            Assert.Equal("", pars);
            Assert.Equal("ana", ownerData);
        }

        [Fact]
        public void AS_RowRequest_DevuelveLaFila()
        {
            Object ownerData = "o";
            Assert.Equal("[\"Empleados\", \"fila\", 2]", Conectado().AS_RowRequest("Empleados", "fila", 2, ref ownerData));
            // The server returns RequestType as ownerData, so it comes back as the integer 2.
            Assert.Equal(2, ownerData);
        }

        [Fact]
        public void AS_ApplyUpdates_DeltaAceptadoDevuelveDBNull()
        {
            int errorCount = -1;
            Object ownerData = "o";
            // The server returns null and the client hands back DBNull.Value; errorCount starts at
            // -1 so the check proves it was written.
            Assert.Equal(DBNull.Value, Conectado().AS_ApplyUpdates("Empleados", "delta", 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            Assert.Equal("\"delta\"", ownerData);
        }

        [Fact]
        public void AS_Execute_DevuelveLosValoresRef()
        {
            Object pars = "p", ownerData = "o";
            Conectado().AS_Execute("Empleados", "update x", ref pars, ref ownerData);
            // Params comes back as the server's text of the command and the original Params.
            Assert.Equal("[\"update x\", \"p\"]", pars);
            Assert.Equal("Empleados", ownerData);
        }

        [Fact]
        public void AS_DataRequest_DevuelveLosDatos()
        {
            // The Data array is sent as it is and appears nested in the echo.
            Assert.Equal("[\"Empresas\", [\"01\", 2]]", Conectado().AS_DataRequest("Empresas", new Object[] { "01", 2 }));
        }

        [Fact]
        public void Generic_DevuelveUsuarioYEntrada()
        {
            Object dataOut;
            // The result is the length of the input array; the company slot is null because
            // AsignaEmpresa was not called.
            Assert.Equal(2, Conectado().Generic(new Object[] { "x", 1 }, out dataOut));
            Assert.Equal(new Object[] { "ana", null, "[\"x\", 1]" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            // A minute either way allows for the time the call takes between both clocks.
            Assert.InRange(Conectado().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidor()
        {
            // There is no result to check, so the test passes if the call raises no exception.
            Conectado().ActualizarSalidas("NOMINA");
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveUnaRutaPorPrograma()
        {
            Object dataOut;
            Conectado().BuscarPathProgramaArreglo(new Object[] { "nomina", "personal" }, "-x", "A", "ana", out dataOut);
            // Each path has the form type/user/program followed by a space and the parameter
            // string.
            Assert.Equal(new Object[] { "A/ana/nomina -x", "A/ana/personal -x" }, dataOut);
        }

        [Fact]
        public void GenerarRMT_DevuelveElResultado()
        {
            // The server returns the length of the input array, here 3.
            Assert.Equal(3, Conectado().GenerarRMT(new Object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_QuedaEnLaSesion()
        {
            var kso = Conectado();
            kso.AsignaEmpresa(new Object[] { "01" });
            Object dataOut;
            kso.Generic(new Object[] { "x" }, out dataOut);
            // The company set by AsignaEmpresa stays in the server session, and Generic reports it
            // at index 1.
            Assert.Equal("01", ((Object[])dataOut)[1]);
        }

        [Fact]
        public void EjecutarSQL_DevuelveDatosYError()
        {
            var kso = Conectado();
            Object dataOut;
            String error;
            Assert.Equal(0, kso.EjecutarSQL(new Object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new Object[] { "ana", null, "[\"select 1\"]" }, dataOut);
            Assert.Equal("", error);
            // A statement made only of whitespace is refused with 1 and the server's message.
            Assert.Equal(1, kso.EjecutarSQL(new Object[] { " " }, out dataOut, out error));
            Assert.Equal("EjecutarSQL: no se recibió una sentencia", error);
        }

        #endregion

        #region Reglas

        [Fact]
        public void Entradas_SeNormalizanAntesDeEnviarse()
        {
            var kso = Conectado();
            int recsOut;
            Object pars = DBNull.Value, ownerData = "o", dataOut;
            // A null CommandText is sent as "" and DBNull Params as [""]; the server echo shows
            // both.
            Assert.Equal("[\"P\", 1, 0, \"\", [\"\"]]", kso.AS_GetRecords("P", 1, out recsOut, 0, null, ref pars, ref ownerData));
            pars = 5;
            // A scalar Params value is wrapped in a one-element array: 5 is sent as [5].
            Assert.Equal("[\"P\", 1, 0, \"c\", [5]]", kso.AS_GetRecords("P", 1, out recsOut, 0, "c", ref pars, ref ownerData));
            // Generic and AS_DataRequest also turn DBNull input into [""].
            kso.Generic(DBNull.Value, out dataOut);
            Assert.Equal("[\"\"]", ((Object[])dataOut)[2]);
            Assert.Equal("[\"P\", [\"\"]]", kso.AS_DataRequest("P", DBNull.Value));
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMExceptionConSuMensaje()
        {
            int resultado;
            Object dataOut;
            String error;
            var kso = Cliente(Direccion(), "", out resultado, out dataOut, out error);
            // The login was refused, so the server faults on GenerarRMT, and its FaultException
            // text reaches the caller unchanged as the COMException message.
            var ex = Assert.Throws<COMException>(() => kso.GenerarRMT(new Object[] { 1 }));
            Assert.Equal("GenerarRMT: no hay un usuario conectado en la sesión", ex.Message);
        }

        [Fact]
        public void EntradaQueNoEsArreglo_SeInformaComoLaReportaElCodigo()
        {
            var kso = Conectado();
            Object dataOut;
            String error;
            // Generic lets the InvalidCastException through; GenerarRMT and EjecutarSQL wrap it in
            // a COMException whose message begins with the type name and two spaces;
            // AS_DataRequest reports it after the type name; ProgramLogin fails without naming it.
            Assert.Throws<InvalidCastException>(() => kso.Generic("x", out dataOut));
            Assert.StartsWith("System.InvalidCastException  ", Assert.Throws<COMException>(() => kso.GenerarRMT("x")).Message);
            Assert.StartsWith("System.InvalidCastException  ", Assert.Throws<COMException>(() => kso.EjecutarSQL("x", out dataOut, out error)).Message);
            Assert.StartsWith("System.InvalidCastException", Assert.Throws<COMException>(() => kso.AS_DataRequest("P", 5)).Message);
            Assert.DoesNotContain("InvalidCastException", Assert.Throws<COMException>(() => kso.ProgramLogin("x", out dataOut, out error)).Message);
        }

        [Fact]
        public void LimiteDeInactividad_ReconectaYRepiteElLogin()
        {
            // The limit is 1 second and the test sleeps 2, so the next call on every session finds
            // it idle.
            String address = Direccion(1);
            KSoClrie registros = Conectado(address), cambios = Conectado(address), sql = Conectado(address);
            sql.AsignaEmpresa(new Object[] { "01" });
            int resultado, recsOut, errorCount;
            Object dataOut, pars = DBNull.Value, ownerData = "o";
            String error;
            // This client shares the host but its login was refused, so its reconnect repeats a
            // failing login.
            KSoClrie rechazado = Cliente(address, "", out resultado, out dataOut, out error);
            // The channel is kept so the test can check, after the reconnect, that it was closed.
            IClientChannel anterior = Canal(registros);
            Thread.Sleep(2000);

            // After the idle abort, the client reconnects, logs in again and repeats the call, so
            // the normal echo comes back.
            Assert.Equal("[\"P\", 1, 0, \"\", [\"\"]]", registros.AS_GetRecords("P", 1, out recsOut, 0, null, ref pars, ref ownerData));
            // The channel that the reconnect replaced is not left open.
            Assert.Equal(CommunicationState.Closed, anterior.State);
            Assert.Equal(DBNull.Value, cambios.AS_ApplyUpdates("P", "delta", 0, out errorCount, ref ownerData));
            Assert.Equal(0, sql.EjecutarSQL(new Object[] { "select 1" }, out dataOut, out error));
            // The company is not replayed after the reconnect.
            Assert.Equal(new Object[] { "ana", null, "[\"select 1\"]" }, dataOut);
            // The repeated login fails, and its error text becomes the COMException message.
            var ex = Assert.Throws<COMException>(() => rechazado.AS_GetRecords("P", 1, out recsOut, 0, null, ref pars, ref ownerData));
            Assert.Equal("ProgramLogin: falta el usuario", ex.Message);
        }

        [Fact]
        public void LimiteDeInactividad_GenericYDataRequestPidenIngresarDeNuevo()
        {
            String address = Direccion(1);
            KSoClrie generic = Conectado(address), dataRequest = Conectado(address);
            Thread.Sleep(2000);
            Object dataOut;
            // Unlike AS_GetRecords, AS_ApplyUpdates and EjecutarSQL, these two calls do not
            // reconnect; they report the Inactividad message instead.
            Assert.Equal(Inactividad, Assert.Throws<COMException>(() => generic.Generic(new Object[] { 1 }, out dataOut)).Message);
            Assert.Equal(Inactividad, Assert.Throws<COMException>(() => dataRequest.AS_DataRequest("P", DBNull.Value)).Message);
        }

        #endregion
    }
}
