// Plays the part of a COM client. A client on Windows creates the class through its ProgId,
// DravoMex.BradaVia; there is no COM here, so the example creates AppServerProxy directly.
// Arguments: host port user password text
using System;
using System.Text;
using AppServerBridge;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (AppServerProxy proxy = new AppServerProxy())
            {
                // Host and port go in as strings from the first two arguments; the tests expect
                // any call made before this one to throw a COMException.
                proxy.Set_Appserver(args[0], args[1]);

                object dataOut;
                string error;
                int code = proxy.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + code + " " + error);
                // ProgramLogin returns 1 when the user or password is refused, so the example ends
                // with exit code 1 and makes no call that needs a logged-in session.
                if (code == 1) return 1;

                proxy.AsignaEmpresa(new object[] { "01" });
                Console.WriteLine("AsignaEmpresa: 01");

                int errorCount;
                object ownerData = null;
                // The delta is the UTF-8 bytes of the fifth argument and MaxErrors is -1;
                // ownerData is passed by reference and handed on to AS_GetRecords, whose value for
                // it is printed.
                object result = proxy.AS_ApplyUpdates("Notes", Encoding.UTF8.GetBytes(args[4]), -1, out errorCount, ref ownerData);
                Console.WriteLine("AS_ApplyUpdates: " + (result is DBNull ? "DBNull" : result) + ", errors " + errorCount);

                int recsOut;
                object parameters = DBNull.Value;
                // Count -1 asks for every stored packet; the result is cast to bytes and decoded
                // as UTF-8, and recsOut gives the number of packets.
                result = proxy.AS_GetRecords("Notes", -1, out recsOut, 0, "select", ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + Encoding.UTF8.GetString((byte[])result) + ", " + recsOut + " packets, " + ownerData);

                Console.WriteLine("AS_GetProviderNames: " + proxy.AS_GetProviderNames());
                Console.WriteLine("BuscarFechaServidor: " + proxy.BuscarFechaServidor());

                code = proxy.EjecutarSQL(new object[] { "update notes set seen = 1" }, out dataOut, out error);
                Console.WriteLine("EjecutarSQL: " + code + " " + string.Join(", ", (object[])dataOut) + error);
            }
            return 0;
        }
    }
}
