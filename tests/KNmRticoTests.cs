using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmRticoBD;
using KNmRticoWCFHost;
using Xunit;

namespace KNmRticoBD.Tests
{
    /// <summary>The stand-in app server on a free loopback port, shared by the tests of a class.</summary>
    public class Servidor : IDisposable
    {
        /// <summary>
        /// The port is kept as a string so that Reiniciar can bind the same port again.
        /// </summary>
        public readonly string Port;
        /// <summary>
        /// Reiniciar replaces this host, so it is not readonly.
        /// </summary>
        public ServiceHost Host;

        public Servidor()
        {
            // Port 0 makes the OS pick a free port, and the listener is stopped at once so that
            // the host can bind that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Port = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Host = KNmRticoWCF.Start(Port);
        }

        /// <summary>
        /// Closes the host and opens it again on the same port: every session drops, as at a restart
        /// of the app server.
        /// </summary>
        public void Reiniciar()
        {
            Host.Close();
            Host = KNmRticoWCF.Start(Port);
        }

        public void Dispose()
        {
            // Abort ends the host at once instead of waiting for open sessions to close.
            Host.Abort();
        }
    }

    /// <summary>
    /// IClassFixture makes xUnit build one Servidor for the class and pass it to each test
    /// instance.
    /// </summary>
    public class KNmRticoTests : IClassFixture<Servidor>
    {
        private readonly Servidor servidor;

        public KNmRticoTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        private KNmRtico Conectar()
        {
            KNmRtico rtico = new KNmRtico();
            rtico.Set_Appserver("localhost", servidor.Port);
            return rtico;
        }

        /// <summary>
        /// The password "clave" is not empty, so the stub's ProgramLogin accepts it and returns 0.
        /// </summary>
        private KNmRtico Entrar(string usuario = "ana")
        {
            KNmRtico rtico = Conectar();
            Assert.Equal(0, rtico.ProgramLogin(new object[] { usuario, "clave" }, out _, out _));
            return rtico;
        }

        /// <summary>
        /// Recibido holds entries from every earlier test and session, so the first inicio entries
        /// are skipped.
        /// </summary>
        private string[] RecibidoDesde(int inicio)
        {
            return KNmRticoWCF.Recibido.Skip(inicio).ToArray();
        }

        [Fact]
        public void ProgramLogin_AbreLaSesionORechazaUnaClaveVacia()
        {
            Assert.Equal(0, Conectar().ProgramLogin(new object[] { "ana", "clave" }, out object datos, out _));
            Assert.Equal(new object[] { "ana" }, (object[])datos);

            // Each Conectar opens a new session, and an empty password sends the stub down its
            // branch that returns 1.
            Assert.Equal(1, Conectar().ProgramLogin(new object[] { "ana", "" }, out _, out string error));
            Assert.Equal("Usuario o clave incorrectos", error);
        }

        [Fact]
        public void BuscarFechaServidor_DaLaHoraDelServidor()
        {
            // Client and host run on the same machine, so a one-minute window on each side is
            // enough.
            Assert.InRange(Entrar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Generic_EnviaLosDatosYUnDBNullComoUnSoloVacio()
        {
            KNmRtico rtico = Entrar();
            Assert.Equal(3, rtico.Generic(new object[] { "a", 1, 2.5 }, out object datos));
            Assert.Equal(new object[] { "a", 1, 2.5 }, (object[])datos);

            // The test expects DBNull.Value to reach the stub as the one-element array { "" },
            // which the stub echoes back while returning its length of 1.
            Assert.Equal(1, rtico.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, (object[])datos);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DaUnPathPorPrograma()
        {
            Entrar().BuscarPathProgramaArreglo(new object[] { "ventas", "compras" }, "", "A", "ana", out object paths);
            Assert.Equal(new object[] { "ventas.exe", "compras.exe" }, (object[])paths);
        }

        [Fact]
        public void ActualizarSalidasAsignaEmpresaYGenerarRMT_LleganAlServidor()
        {
            KNmRtico rtico = Entrar();
            // The stub's Anotar writes list arguments comma-joined, so { "r1", "r2" } is logged as
            // GenerarRMT(r1, r2).
            int inicio = KNmRticoWCF.Recibido.Count;
            rtico.ActualizarSalidas("P01");
            rtico.AsignaEmpresa(new object[] { "E01" });
            Assert.Equal(2, rtico.GenerarRMT(new object[] { "r1", "r2" }));
            Assert.Equal(new[] { "ActualizarSalidas(P01)", "AsignaEmpresa(E01)", "GenerarRMT(r1, r2)" }, RecibidoDesde(inicio));
        }

        [Fact]
        public void EjecutarSQL_DevuelveLosDatosOElErrorDelServidor()
        {
            KNmRtico rtico = Entrar();
            Assert.Equal(0, rtico.EjecutarSQL(new object[] { "select 1" }, out object datos, out _));
            Assert.Equal(new object[] { "select 1" }, (object[])datos);

            Assert.Equal(1, rtico.EjecutarSQL(new object[] { "" }, out _, out string error));
            Assert.Equal("Sentencia SQL vacia", error);
        }

        [Fact]
        public void IAppServer_GuardaYLeeElPaqueteDelProveedor()
        {
            // Assigning the client to Midas.IAppServer makes these calls go through the interface.
            Midas.IAppServer app = Entrar();
            byte[] paquete = { 1, 2, 3 };
            object owner = null;
            // The stub returns null, but the test expects the client to hand back DBNull.Value.
            Assert.Equal(DBNull.Value, app.AS_ApplyUpdates("clientes", paquete, 0, out int errores, ref owner));
            Assert.Equal(0, errores);

            object parametros = DBNull.Value;
            // The stub returns the packet stored by AS_ApplyUpdates and sets RecsOut to 1 because
            // that packet exists.
            Assert.Equal(paquete, app.AS_GetRecords("clientes", -1, out int registros, 0, null, ref parametros, ref owner));
            Assert.Equal(1, registros);
            Assert.Equal("", parametros);
            // Providers stored by other tests stay in the static dictionary, so the check uses
            // Contains rather than an exact list.
            Assert.Contains("clientes", ((string)app.AS_GetProviderNames()).Split(';'));

            // AS_Execute stores Params under the provider name, and AS_GetParams then reads that
            // stored value back.
            object datos = new byte[] { 9 };
            app.AS_Execute("clientes", "update", ref datos, ref owner);
            Assert.Equal(new byte[] { 9 }, app.AS_GetParams("clientes", ref owner));

            Assert.Equal("", app.AS_DataRequest("clientes", DBNull.Value));
            Assert.Equal("fila", app.AS_RowRequest("clientes", "fila", 0, ref owner));
        }

        [Fact]
        public void SinLogin_LaLlamadaDaComExceptionConElTextoDelServidor()
        {
            // Without a login, the stub's Sesion throws a FaultException, and the test expects it
            // to surface as a COMException that carries the same text.
            COMException error = Assert.Throws<COMException>(() => Conectar().BuscarFechaServidor());
            Assert.Contains("Sesion no iniciada", error.Message);
        }

        /// <summary>
        /// Under Mono a session dropped by a restart reaches the client as a TimeoutException: each
        /// call logs in again, AS_GetRecords retries, and the writes are not sent a second time.
        /// </summary>
        [Fact]
        public void SesionCaida_EntranDeNuevoYSoloAS_GetRecordsReintenta()
        {
            // The user "reintento" and the provider "reintento" keep this test's stored packet
            // apart from the "clientes" packet of other tests.
            KNmRtico rtico = Entrar("reintento");
            object owner = null;
            rtico.AS_ApplyUpdates("reintento", new byte[] { 7 }, 0, out _, ref owner);

            servidor.Reiniciar();
            int inicio = KNmRticoWCF.Recibido.Count;
            Assert.Throws<COMException>(() => rtico.EjecutarSQL(new object[] { "select 2" }, out _, out _));
            // After the restart, the failing call leaves only a new ProgramLogin in the trace, so
            // the SQL itself was not sent again.
            Assert.Equal(new[] { "ProgramLogin(reintento, clave)" }, RecibidoDesde(inicio));
            Assert.Equal(0, rtico.EjecutarSQL(new object[] { "select 2" }, out object datos, out _));
            Assert.Equal(new object[] { "select 2" }, (object[])datos);

            servidor.Reiniciar();
            // A write after a restart fails instead of being resent.
            Assert.Throws<COMException>(() => rtico.AS_ApplyUpdates("reintento", new byte[] { 8 }, 0, out _, ref owner));

            servidor.Reiniciar();
            inicio = KNmRticoWCF.Recibido.Count;
            object parametros = DBNull.Value;
            // The stub keeps packets in a static dictionary, so { 7 } survives the restarts, and
            // since { 8 } never arrived it does not replace it. Only ProgramLogin appears in the
            // trace because the stub's AS_GetRecords logs nothing.
            Assert.Equal(new byte[] { 7 }, rtico.AS_GetRecords("reintento", -1, out _, 0, "", ref parametros, ref owner));
            Assert.Equal(new[] { "ProgramLogin(reintento, clave)" }, RecibidoDesde(inicio));
        }

        [Fact]
        public void SesionCaida_AS_ExecuteNoReconectaYDisposeNoFalla()
        {
            KNmRtico rtico = Entrar();
            servidor.Reiniciar();
            int inicio = KNmRticoWCF.Recibido.Count;
            object parametros = "p", owner = null;
            Assert.Throws<COMException>(() => rtico.AS_Execute("clientes", "update", ref parametros, ref owner));
            // Unlike EjecutarSQL, the failed AS_Execute leaves no ProgramLogin in the trace.
            Assert.Empty(RecibidoDesde(inicio));
            // Dispose is called on a client whose session has dropped, and the test requires that
            // it does not throw.
            rtico.Dispose();
        }
    }
}
