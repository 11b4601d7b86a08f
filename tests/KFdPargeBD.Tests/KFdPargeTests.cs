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
        readonly int port;
        ServiceHost host;
        readonly StringWriter log = new StringWriter();

        public KFdPargeTests()
        {
            // Binding to port 0 makes the OS choose a free port; the listener is stopped again so
            // the service host can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Console output is process-wide, so every line the server prints, including lines for
            // calls that fail, ends up in log.
            Console.SetOut(log);
            // The provider order set here is the order that AS_GetProviderNames must report.
            host = KFdPargeService.Start(port, "dspEmpleados", "dspCargos");
        }

        public void Dispose()
        {
            // Abort closes the host at once instead of waiting for open sessions to finish.
            host.Abort();
        }

        KFdParge Connect()
        {
            KFdParge parge = new KFdParge();
            parge.Set_Appserver("localhost", port.ToString());
            return parge;
        }

        /// <summary>
        /// Asserting 0 here stops a test at the login step when login fails, before the call under
        /// test runs.
        /// </summary>
        KFdParge LoggedIn()
        {
            KFdParge parge = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, parge.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            return parge;
        }

        /// <summary>
        /// Clearing log between abort and start lets StartsWith checks see only what the new host
        /// printed.
        /// </summary>
        void Restart()
        {
            host.Abort();
            log.GetStringBuilder().Clear();
            host = KFdPargeService.Start(port, "dspEmpleados", "dspCargos");
        }

        [Fact]
        public void ProgramLogin_GivesTheUserBack_OrTheServersMessage()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Connect().ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);

            // An empty password gives result 1 and the server's message in error.
            Assert.Equal(1, Connect().ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.Equal("Usuario y contraseña son obligatorios", error);
        }

        [Fact]
        public void Generic_RoundTripsTheArray_AndSendsDBNullAsEmptyString()
        {
            KFdParge parge = LoggedIn();
            object dataOut;
            Assert.Equal(3, parge.Generic(new object[] { "a", 2, 3.5 }, out dataOut));
            Assert.Equal(new object[] { "a", 2, 3.5 }, dataOut);

            // DBNull.Value reaches the server as one empty string, so the array length returned is
            // 1.
            Assert.Equal(1, parge.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_GivesTheServersTime()
        {
            KFdParge parge = LoggedIn();
            // before is read ahead of the call, and client and server share one clock, so the
            // server's time must fall between before and DateTime.Now.
            DateTime before = DateTime.Now;
            DateTime date = parge.BuscarFechaServidor();
            Assert.InRange(date, before, DateTime.Now);
        }

        [Fact]
        public void ProgramCalls_ReachTheServer_AndAnEmptyCodeRaisesItsMessage()
        {
            KFdParge parge = LoggedIn();
            parge.ActualizarSalidas("P01");
            parge.AsignaEmpresa(new object[] { "E1" });
            object dataOut;
            parge.BuscarPathProgramaArreglo(new object[] { "P01", "P02" }, "x=1", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "P01", "P02", "x=1", "A", "ana" }, dataOut);
            Assert.Equal(2, parge.GenerarRMT(new object[] { "R1", "R2" }));
            // Each server line starts with the logged-in user, quotes strings and brackets arrays,
            // as the server's Show formats them.
            Assert.Contains("ana: ActualizarSalidas(\"P01\")", log.ToString());
            Assert.Contains("ana: AsignaEmpresa([\"E1\"])", log.ToString());

            // A FaultException thrown by the server reaches the caller as a COMException that
            // keeps the server's message.
            COMException error = Assert.Throws<COMException>(() => parge.ActualizarSalidas(""));
            Assert.Contains("falta el código del programa", error.Message);
        }

        [Fact]
        public void EjecutarSQL_GivesResultAndData_OrTheReasonForEmptySql()
        {
            KFdParge parge = LoggedIn();
            object dataOut;
            string error;
            Assert.Equal(0, parge.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);

            Assert.Equal(1, parge.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("EjecutarSQL: el texto SQL está vacío", error);
        }

        [Fact]
        public void AS_GetProviderNames_ListsTheServersProviders()
        {
            Assert.Equal("dspEmpleados,dspCargos", LoggedIn().AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetRecords_WrapsParams_SendsNullTextAsEmpty_AndHandsParamsBackEmpty()
        {
            KFdParge parge = LoggedIn();
            object parameters = DBNull.Value, ownerData = "";
            int recsOut;
            // The null CommandText arrives as "", and the DBNull.Value parameters arrive wrapped
            // as [""].
            object packet = parge.AS_GetRecords("dspEmpleados", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal("AS_GetRecords(\"dspEmpleados\", -1, 0, \"\", [\"\"], \"\")", Encoding.UTF8.GetString((byte[])packet));
            // Whatever was passed in, parameters comes back as an empty string.
            Assert.Equal("", parameters);

            // A single value such as 5 is wrapped into a one-element array, [5].
            parameters = 5;
            packet = parge.AS_GetRecords("dspCargos", 10, out recsOut, 0, "WHERE 1", ref parameters, ref ownerData);
            Assert.Equal("AS_GetRecords(\"dspCargos\", 10, 0, \"WHERE 1\", [5], \"\")", Encoding.UTF8.GetString((byte[])packet));
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_ApplyUpdates_HandsANullAnswerOnAsDBNull()
        {
            object ownerData = "";
            int errorCount;
            // The server answers null, and the client hands that on as DBNull.Value.
            Assert.Equal(DBNull.Value, LoggedIn().AS_ApplyUpdates("dspEmpleados", "delta", 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
        }

        [Fact]
        public void OtherASCalls_ReachTheServer_AndAnUnknownProviderRaisesItsName()
        {
            KFdParge parge = LoggedIn();
            object ownerData = "od", parameters = "p";
            Assert.Equal("AS_GetParams(\"dspEmpleados\", \"od\")", parge.AS_GetParams("dspEmpleados", ref ownerData));
            Assert.Equal("AS_RowRequest(\"dspEmpleados\", \"row\", 2, \"od\")", parge.AS_RowRequest("dspEmpleados", "row", 2, ref ownerData));
            // DBNull.Value Data reaches the server as [""], the same as in Generic.
            Assert.Equal("AS_DataRequest(\"dspEmpleados\", [\"\"])", parge.AS_DataRequest("dspEmpleados", DBNull.Value));
            parge.AS_Execute("dspEmpleados", "DELETE", ref parameters, ref ownerData);
            // The server writes its call text into Params, and the ref argument carries that text
            // back to the caller.
            Assert.Equal("AS_Execute(\"dspEmpleados\", \"DELETE\", \"p\", \"od\")", parameters);

            COMException error = Assert.Throws<COMException>(() => parge.AS_GetParams("dspOtro", ref ownerData));
            Assert.Contains("dspOtro", error.Message);
        }

        [Fact]
        public void CallBeforeLogin_RaisesTheServersText()
        {
            // Connect gives a client with no session, so the server's check refuses the call with
            // its login message.
            COMException error = Assert.Throws<COMException>(() => Connect().BuscarFechaServidor());
            Assert.Contains("la sesión no ha iniciado con ProgramLogin", error.Message);
        }

        [Fact]
        public void AfterADroppedConnection_RetryingCallsLogInAgain_OthersRaise()
        {
            KFdParge parge = LoggedIn();
            object dataOut, parameters = "", ownerData = "";
            string error;
            int recsOut;
            // Under Mono the call after a drop fails with a TimeoutException, which these retry.
            Restart();
            // The new host has no session. The call still succeeds, and the log starts with "-:
            // ProgramLogin(ana)": the client logged in again without a user and only then repeated
            // the call.
            Assert.Equal(0, parge.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.StartsWith("-: ProgramLogin(ana)", log.ToString());
            Restart();
            Assert.NotNull(parge.AS_GetRecords("dspEmpleados", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.StartsWith("-: ProgramLogin(ana)", log.ToString());
            Restart();
            // AS_Execute does not go through that re-login after a drop, so it raises a
            // COMException.
            Assert.Throws<COMException>(() => parge.AS_Execute("dspEmpleados", "DELETE", ref parameters, ref ownerData));

            // A channel that was in use, since a fresh one to a stopped in-process host hangs.
            KFdParge stopped = LoggedIn();
            host.Abort();
            // With the host gone, ProgramLogin still returns 0 but puts a message in error, unlike
            // a refused login, which returns 1.
            Assert.Equal(0, stopped.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            KFdParge parge = LoggedIn();
            parge.Dispose();
            // After Dispose the channel is closed, so any later call raises a COMException.
            Assert.Throws<COMException>(() => parge.BuscarFechaServidor());
        }
    }
}
