/*
 * Exposes a COM-creatable object that forwards each call to a session-bound WCF service channel
 * and turns service errors into COMException for the COM client. Set_Appserver must run first
 * because it stores host and port and builds the channel held in com. Before that, a call that
 * reaches the service throws a NullReferenceException, which the catch-all wraps in a
 * COMException. ProgramLogin saves its input in g_data_in. InicializaServer replays that login on
 * a fresh channel, and some methods call it after a CommunicationException or TimeoutException,
 * then retry once or report the error. Dispose closes or aborts the current channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace AppServerBridge
{
    /// <summary>
    /// The class is registered for COM under a fixed class GUID and ProgID. AutoDual exposes the
    /// public members through a generated dual class interface, so changing member order or
    /// signatures changes that interface for existing clients.
    /// </summary>
    [Guid("D2C4FEBE-7674-4A25-BA8F-76ECECA247BC")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("DravoMex.BradaVia"), ComVisible(true)]
    public class AppServerProxy : IAppServerProxy, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Holds the live service channel, which is null until Set_Appserver runs. Each
        /// Set_Appserver call replaces it, and every forwarding method reads it.
        /// </summary>
        private AppServerBridge.ServiceReference.IAppServerService com;
        /// <summary>
        /// Replaces the underlying exception text in the COMException raised on timeouts and, in
        /// some methods, on dropped connections. It is appended to the exception's type name.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region variables contingencia
        /// <summary>
        /// These fields hold copies of the last login input and of host and port, so
        /// InicializaServer can rebuild the channel and log in again without the COM caller.
        /// g_data_out and g_Txterror receive the outputs of that replayed login.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        private string g_host;
        private string g_port;
        #endregion

        /// <summary>
        /// The constructor is parameterless so COM can create the object. No channel exists until
        /// Set_Appserver is called.
        /// </summary>
        public AppServerProxy()
        {

        }

        /// <summary>
        /// Hace la llamada a la función de inicio de sesión
        /// </summary>
        private void InicializaServer()
        {
            // The channel is rebuilt first and the login is then replayed on the new session.
            // g_data_in holds whatever the last ProgramLogin call received, or null if there was
            // none.
            Set_Appserver(g_host, g_port);

            // Only a result of 1 counts as a failed login and raises the server's error text.
            // ProgramLogin returns 0 when the replay itself hits a communication or timeout error,
            // so that case does not throw here and the caller's retry still runs on the new
            // channel.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string host, string port)
        {
            // Host and port are stored so that InicializaServer can reconnect to the same
            // endpoint.
            g_host = host;
            g_port = port;

            // Each call builds a new channel and replaces the reference. The previous channel is
            // aborted, so that channels do not pile up on reconnects.
            if (this.com != null) ((IClientChannel)com).Abort();
            // ServiceWrapper builds the endpoint from host and port, and only its Channel is kept.
            this.com = new ServiceWrapper<AppServerBridge.ServiceReference.IAppServerService>(host, port).Channel;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // On a dropped connection, this method reconnects, logs in again and retries exactly
            // once. Any exception from the retry goes straight to the caller as it is, without being
            // wrapped in a COMException. On a timeout it reconnects and reports the timeout.
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller receives a database
                // null instead of an empty variant.
                return ((result == null) ? DBNull.Value : result);
            }
            catch (FaultException ex)
            {
                // A service-side fault keeps only its message text, without the exception type
                // name.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return ((result == null) ? DBNull.Value : result);
            }
            catch (TimeoutException TimeoutEx)
            {
                // The server may have applied the delta already, so it is not sent again.
                this.InicializaServer();
                throw new COMException(TimeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // The type name and message are joined with no separator, for example the full
                // exception type name followed directly by its message text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null) CommandText = "";

            // A DBNull parameter set becomes an empty string, which the next step wraps as the
            // one-element array [""].
            if (Params is System.DBNull) Params = "";

            object[] p_Params;
            // The contract expects object[], so a scalar is wrapped, for example 5 becomes [5].
            if (Params is object[])
                p_Params = (object[])Params;
            else
            {
                p_Params = new object[1];
                p_Params[0] = Params;
            }

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p_Params, ref OwnerData);
                // Params is reset to an empty string on return instead of receiving p_Params.
                // Parameter values the server hands back through the ref array therefore never
                // reach the caller.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p_Params, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates and EjecutarSQL, a timeout here reconnects and then
                // repeats the call once.
                this.InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p_Params, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] p_Data;
            // Anything other than DBNull must already be an object[]. The cast sits before the
            // try, so a value of the wrong type is not turned into a COMException.
            if (!(Data is System.DBNull))
            {
                p_Data = (object[])Data;
            }
            else
            {
                // DBNull is sent as the one-element array [""].
                p_Data = new object[1];
                p_Data[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, p_Data);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return com.AS_DataRequest(ProviderName, p_Data);
            }
            catch (TimeoutException TimeoutEx)
            {
                // A timeout is reported without reconnecting, so the next call still uses the
                // current channel.
                throw new COMException(TimeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                // This method takes no arguments, so it has nothing to convert before forwarding.
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException TimeoutEx)
            {
                throw new COMException(TimeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // A dropped connection leads to a reconnect and exactly one retry, in the same way
                // as AS_DataRequest.
                this.InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException TimeoutEx)
            {
                throw new COMException(TimeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is forwarded as it is, with no DBNull or array conversion.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException TimeoutEx)
            {
                throw new COMException(TimeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This method never reconnects. A dropped connection is reported with the communication
        /// error's own message, and the channel is left unchanged.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException comException)
            {
                throw new COMException(comException.Message);
            }
            catch (TimeoutException TimeoutEx)
            {
                throw new COMException(TimeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the cast and the call, so InicializaServer can replay
                // it even if this attempt fails.
                g_data_in = p_data_in;
                // p_data_in must be an object[] or null. Any other type throws
                // InvalidCastException, which the catch-all below wraps.
                object[] p_ObjDatosIN = (object[])p_data_in;
                object[] p_ObjDatosOUT;
                int result = com.ProgramLogin(p_ObjDatosIN, out p_ObjDatosOUT, out p_txtError);

                p_data_out = p_ObjDatosOUT;

                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException comException)
            {
                // Communication and timeout errors are not thrown. The method returns 0, sets
                // p_data_out to the boxed integer 0 and puts the error text in p_txtError, so the
                // return value alone does not show the failure.
                p_data_out = 0;
                p_txtError = comException.Message;
                return 0;
            }
            catch (TimeoutException TimeoutEx)
            {
                p_data_out = 0;
                p_txtError = TimeoutEx.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // This catch-all keeps only the message, without the type name that the other
                // methods add.
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] _DataIN;
            // DBNull becomes [""]. Any other value must be an object[], cast here before the try.
            if (pDataIN is System.DBNull)
            {
                _DataIN = new object[1];
                _DataIN[0] = "";
            }
            else
            {
                _DataIN = (object[])pDataIN;
            }
            try
            {
                object[] p_ObjDatosOUT;
                int result = com.Generic(_DataIN, out p_ObjDatosOUT);
                pDataOUT = p_ObjDatosOUT;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException commException)
            {
                // A dropped connection is not retried. The COM caller receives the type name
                // followed by Message.
                throw new COMException(commException.GetType().FullName + Message);
            }
            catch (TimeoutException TimeoutEx)
            {
                throw new COMException(TimeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException commException)
            {
                // From this method on, the type name and the text are joined by two spaces.
                throw new COMException(commException.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TimeoutEx)
            {
                throw new COMException(TimeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException commException)
            {
                throw new COMException(commException.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TimeoutEx)
            {
                throw new COMException(TimeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a wrong argument type is reported as a
                // COMException with System.InvalidCastException followed by two spaces and its
                // message.
                object[] p_ArrPrograma = (object[])pArrPrograma;
                object[] p_ObjDatosOUT;
                com.BuscarPathProgramaArreglo(p_ArrPrograma, pStParams, pStTipUsua, pStCodUsua, out p_ObjDatosOUT);
                pDataOUT = p_ObjDatosOUT;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException commException)
            {
                throw new COMException(commException.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TimeoutEx)
            {
                throw new COMException(TimeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] p_pDatosIN = (object[])pDataIN;
                // The service's integer result is returned unchanged.
                return com.GenerarRMT(p_pDatosIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException commException)
            {
                throw new COMException(commException.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TimeoutEx)
            {
                throw new COMException(TimeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] p_pDatosIN = (object[])pDataIN;
                // The array is forwarded unchanged, and nothing is returned to the caller.
                com.AsignaEmpresa(p_pDatosIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException commException)
            {
                throw new COMException(commException.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TimeoutEx)
            {
                throw new COMException(TimeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// This behaves like AS_ApplyUpdates: on a dropped connection it reconnects, logs in again
        /// and runs the SQL once more; on a timeout it reconnects and reports the timeout, because
        /// the server may have processed the statement already.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] p_pDatosIN = (object[])pDataIN;
                object[] p_ObjDatosOUT;
                int result = com.EjecutarSQL(p_pDatosIN, out p_ObjDatosOUT, out pStError);
                pDataOUT = p_ObjDatosOUT;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                // The cast and locals are repeated because variables declared in the try block are
                // not in scope inside the catch block.
                object[] p_pDatosIN = (object[])pDataIN;
                object[] p_ObjDatosOUT;
                int result = com.EjecutarSQL(p_pDatosIN, out p_ObjDatosOUT, out pStError);
                pDataOUT = p_ObjDatosOUT;
                return result;
            }
            catch (TimeoutException TimeoutEx)
            {
                // The server may have run the statement already, so it is not sent again.
                this.InicializaServer();
                throw new COMException(TimeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Dispose only acts on the channel held now. It does not clear com, and it does nothing if
        /// Set_Appserver was never called.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                // A faulted channel is aborted because Close throws on a faulted WCF channel.
                // Otherwise Close ends the session in an orderly way.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((ICommunicationObject)com).Close();
            }
        }
    }
}
