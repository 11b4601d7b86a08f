using KFdPargeBD;
using KFdPargeWCF;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using Xunit;

namespace KFdPargeBD.Tests
{
    /// <summary>
    /// Drives KFdParge as a COM client does, against the stand-in server hosted in-process on a
    /// free localhost port; the server's printed lines show what reached it.
    /// </summary>
    public class KFdPargeTests : IDisposable
    {
        readonly string port;
        ServiceHost host;
        readonly StringWriter log = new StringWriter();

        public KFdPargeTests()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Console.SetOut(log);
            host = KFdPargeService.Start(int.Parse(port), "dspEmpleados", "dspCargos");
        }

        public void Dispose()
        {
            host.Abort();
        }

        KFdParge Connect()
        {
            KFdParge parge = new KFdParge();
            parge.Set_Appserver("localhost", port);
            return parge;
        }

        KFdParge LoggedIn()
        {
            KFdParge parge = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, parge.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            return parge;
        }

        void Restart()
        {
            host.Abort();
            host = KFdPargeService.Start(int.Parse(port), "dspEmpleados", "dspCargos");
        }

        [Fact]
        public void ProgramLogin_GivesTheUserBack_OrTheServersMessage()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Connect().ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);

            Assert.Equal(1, Connect().ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.Equal("Usuario y contraseña son obligatorios", error);
        }
    }
}
