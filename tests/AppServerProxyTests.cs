using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using AppServerBridge;
using Xunit;

namespace Tests
{
    public class AppServerProxyTests : IDisposable
    {
        private readonly int port;
        private ServiceHost host;
        private readonly AppServerProxy proxy = new AppServerProxy();

        public AppServerProxyTests()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so the
            // service host can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = AppServerService.Start(port, "ana", "secret");
        }

        public void Dispose()
        {
            // The session list is static and shared by every host in the process, so the channels
            // are aborted and the list emptied before the host goes.
            AppServerService.AbortSessions();
            host.Abort();
        }

        private object Login()
        {
            proxy.Set_Appserver("localhost", port.ToString());
            object dataOut;
            string error;
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
            return dataOut;
        }

        [Fact]
        public void LoginReturnsTheServersAnswer()
        {
            Assert.Equal(new object[] { "ana" }, Login());

            object dataOut;
            string error;
            Assert.Equal(1, proxy.ProgramLogin(new object[] { "ana", "wrong" }, out dataOut, out error));
            Assert.Equal("The user or password is wrong", error);

            // With the session dropped, the login call is still expected to return 0, but with
            // dataOut 0 in place of the user array and a non-empty error text.
            AppServerService.AbortSessions();
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void CallBeforeSetAppserverThrowsComException()
        {
            Assert.Throws<COMException>(() => proxy.BuscarFechaServidor());
        }

        [Fact]
        public void ApplyUpdatesThenGetRecordsReturnsThePackets()
        {
            Login();
            int errorCount, recsOut;
            object ownerData = null;
            // The server returns null here, which the test expects the proxy to turn into
            // DBNull.Value.
            Assert.Equal(DBNull.Value, proxy.AS_ApplyUpdates("Orders", new byte[] { 1, 2 }, -1, out errorCount, ref ownerData));
            // A lost answer is reported and the delta, already applied, is not sent again.
            AppServerService.DropNextAnswer = true;
            // The server stores packet {3} before aborting the channel, so storage now holds {1,2}
            // and {3}.
            Assert.Throws<COMException>(() => proxy.AS_ApplyUpdates("Orders", new byte[] { 3 }, -1, out errorCount, ref ownerData));

            object parameters = DBNull.Value;
            // The server builds OwnerData as command text, a colon and the parameter count, so
            // ":1" shows that a null command goes out as an empty string and DBNull as one
            // parameter.
            Assert.Equal(new byte[] { 1, 2, 3 }, proxy.AS_GetRecords("Orders", -1, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(2, recsOut);
            Assert.Equal(":1", ownerData);

            parameters = 5;
            proxy.AS_GetRecords("Orders", 1, out recsOut, 0, "select", ref parameters, ref ownerData);
            Assert.Equal("select:1", ownerData);
            // Count 1 keeps one packet; the single value 5 also goes as one parameter, and the
            // test expects parameters to come back as an empty string.
            Assert.Equal("", parameters);

            Assert.Contains("Orders", (string)proxy.AS_GetProviderNames());
            Assert.Equal(2, proxy.AS_GetParams("Orders", ref ownerData));
        }

        [Fact]
        public void DataRequestAndGenericSendDbNullAsOneItem()
        {
            Login();
            // The server returns the item count and the items reversed, so a count of 1 and {""}
            // show that DBNull is sent as one empty-string item.
            Assert.Equal(1, proxy.AS_DataRequest("Orders", DBNull.Value));
            object dataOut;
            Assert.Equal(1, proxy.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
            Assert.Equal(2, proxy.Generic(new object[] { "a", "b" }, out dataOut));
            Assert.Equal(new object[] { "b", "a" }, dataOut);
        }

        [Fact]
        public void RowRequestAndExecuteReachTheServer()
        {
            Login();
            object ownerData = null, parameters = null;
            Assert.Equal("row", proxy.AS_RowRequest("Orders", "row", 0, ref ownerData));
            proxy.AS_Execute("Orders", "recalc", ref parameters, ref ownerData);
            // The server counts AS_Execute calls per session, so the first call in this session
            // sets OwnerData to 1.
            Assert.Equal(1, ownerData);

            COMException fault = Assert.Throws<COMException>(() => proxy.AS_Execute("Orders", "", ref parameters, ref ownerData));
            Assert.Equal("The command is empty", fault.Message);
        }

        [Fact]
        public void ApplicationCallsReachTheServer()
        {
            Login();
            // The company set here is the first part of each path, giving company/program/params,
            // as in 01/NOM/p.
            proxy.AsignaEmpresa(new object[] { "01" });
            object paths;
            proxy.BuscarPathProgramaArreglo(new object[] { "NOM" }, "p", "U", "ana", out paths);
            Assert.Equal(new object[] { "01/NOM/p" }, paths);
            Assert.Equal(2, proxy.GenerarRMT(new object[] { "a", "b" }));
            proxy.ActualizarSalidas("NOM");
            Assert.True((DateTime.Now - proxy.BuscarFechaServidor()).Duration() < TimeSpan.FromMinutes(1));

            object dataOut;
            string error;
            Assert.Equal(0, proxy.EjecutarSQL(new object[] { "delete from t1" }, out dataOut, out error));
            // The server counts each statement text across sessions; this text is used only here,
            // so its first run is 1.
            Assert.Equal(new object[] { "delete from t1", 1 }, dataOut);
            Assert.Equal(1, proxy.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void DroppedConnectionReconnectsAndRetries()
        {
            Login();
            AppServerService.AbortSessions();
            int recsOut;
            object ownerData = null, parameters = "x";
            // The new session has not logged in, so this call can only succeed if the proxy
            // reconnects and logs in again before retrying; "x" goes as one parameter.
            proxy.AS_GetRecords("Empty", -1, out recsOut, 0, "select", ref parameters, ref ownerData);
            Assert.Equal("select:1", ownerData);

            // A lost answer is reported and the statement, already run, is not sent again; the
            // channel is rebuilt for the next call.
            AppServerService.DropNextAnswer = true;
            object dataOut;
            string error;
            Assert.Throws<COMException>(() => proxy.EjecutarSQL(new object[] { "delete from t2" }, out dataOut, out error));
            Assert.Equal(0, proxy.EjecutarSQL(new object[] { "delete from t2" }, out dataOut, out error));
            // The count is 2 because the first call ran on the server even though its answer was
            // lost.
            Assert.Equal(new object[] { "delete from t2", 2 }, dataOut);

            host.Abort();
            AppServerService.AbortSessions();
            // The restarted host expects a different password, so the proxy's renewed login fails
            // and the login error text becomes the exception message.
            host = AppServerService.Start(port, "ana", "changed");
            COMException refused = Assert.Throws<COMException>(() => proxy.EjecutarSQL(new object[] { "delete from t2" }, out dataOut, out error));
            Assert.Equal("The user or password is wrong", refused.Message);
        }

        [Fact]
        public void ExecuteAndGenericDoNotReconnect()
        {
            Login();
            AppServerService.AbortSessions();
            object ownerData = null, parameters = null, dataOut;
            Assert.Throws<COMException>(() => proxy.AS_Execute("Orders", "recalc", ref parameters, ref ownerData));
            Assert.Throws<COMException>(() => proxy.Generic(new object[] { "a" }, out dataOut));
        }

        [Fact]
        public void DisposeClosesOpenAndFaultedChannels()
        {
            // After Dispose the proxy has no channel, so calls fail until Set_Appserver is called
            // again, as Login does.
            Login();
            proxy.Dispose();
            Assert.Throws<COMException>(() => proxy.BuscarFechaServidor());

            Login();
            AppServerService.AbortSessions();
            Assert.Throws<COMException>(() => proxy.BuscarFechaServidor());
            // Mono leaves a dropped channel Opened, so this Dispose closes it as well.
            proxy.Dispose();
        }
    }
}
