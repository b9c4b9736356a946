using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using KNmRticoBD;
using KNmRticoWCFHost;
using Xunit;

namespace KNmRticoBD.Tests
{
    /// <summary>The stand-in app server on a free loopback port, shared by the tests of a class.</summary>
    public class Servidor : IDisposable
    {
        public readonly string Port;
        public ServiceHost Host;

        public Servidor()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Port = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Host = KNmRticoWCF.Start(Port);
        }

        public void Dispose()
        {
            Host.Abort();
        }
    }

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

        [Fact]
        public void ProgramLogin_AbreLaSesionORechazaUnaClaveVacia()
        {
            Assert.Equal(0, Conectar().ProgramLogin(new object[] { "ana", "clave" }, out object datos, out _));
            Assert.Equal(new object[] { "ana" }, (object[])datos);

            Assert.Equal(1, Conectar().ProgramLogin(new object[] { "ana", "" }, out _, out string error));
            Assert.Equal("Usuario o clave incorrectos", error);
        }
    }
}
