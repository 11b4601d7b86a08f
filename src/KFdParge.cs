/*
 * Exposes a session-based WCF service to COM clients through a class whose members mostly pass
 * their arguments on to a channel of the service contract and return its results. The caller must
 * call Set_Appserver first, to create the channel, and then ProgramLogin, which opens the server
 * session and keeps its input for later re-logins. Every method turns service errors into
 * COMException. After a CommunicationException, or in some methods a TimeoutException, several
 * methods reconnect through InicializaServer and retry the call once. InicializaServer rebuilds
 * the channel from the stored host and port and replays the stored login.
 */
using KactusDiscovery;
using KFdPargeBD.ServiceReference;
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KFdPargeBD
{
    /// <summary>
    /// COM contract for the methods that are not part of IAppServer; its Guid fixes its identity
    /// for COM clients, so changing it breaks clients that are already registered.
    /// </summary>
    [Guid("140CC979-1596-40E5-A41C-01AE17C03ECD")]
    [ComVisible(true)]
    public interface IKFdParge
    {
        void Set_Appserver(string host, string port);
        /// <summary>
        /// Returns the server's login code; InicializaServer treats 1 as a failed login, and the
        /// wrapper itself returns 0 when the channel fails.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);        
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError);
    }


    /// <summary>
    /// Besides this interface the class implements IAppServer, whose AS_ methods relay to the
    /// matching service operations; AutoDual publishes the class's own members to COM late- and
    /// early-bound clients.
    /// </summary>
    [Guid("BEE218C2-B3C9-49AB-9F5E-41ED87E6FDD5")]
    [ProgId("KFdPargeBD.KFdParge")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KFdParge : IKFdParge, IAppServer, IDisposable
    {
        #region "DECLARACIÓN DE VARIABLES"

        /// <summary>
        /// Proxy channel of the WCF contract; it stays null until Set_Appserver runs, so any
        /// service method called before that fails when it reaches this field.
        /// </summary>
        private IKFdPargeWCF com = null;
        /// <summary>
        /// Inactivity-timeout text shown to COM callers, prefixed with the exception type name, in
        /// place of the raw WCF message for timeouts and dropped connections.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// The last login input, saved by ProgramLogin so that InicializaServer can open a new
        /// session with the same credentials.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Login output and error text written only by the replayed login in InicializaServer; the
        /// error text becomes the COMException message when that login returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Endpoint saved by Set_Appserver so that InicializaServer can rebuild the channel without
        /// the caller.
        /// </summary>
        string g_host;
        string g_port;

        #endregion
  
        #region "MÉTODOS AppServer"

        /// <summary>
        /// COM returns a null result as DBNull.Value, so a null from the server reaches the COM
        /// caller as an empty variant rather than a null reference.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object resultado;
            try
            {
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if(resultado == null){
                    return DBNull.Value;
                }
                return resultado;
            }
            catch (FaultException ex)
            { throw new COMException(ex.Message); }
            catch (CommunicationException)
            {
                // The retry runs inside the catch block, so an exception it throws does not pass
                // through the sibling handlers below and reaches the caller unconverted.
                InicializaServer();
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                 if(resultado == null){
                    return DBNull.Value;
                }
                return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if(resultado == null){
                    return DBNull.Value;
                }
                return resultado;
            }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Adapts COM variants to the contract's object[] parameter: a missing CommandText or a
        /// DBNull Params becomes an empty string, and a single value is wrapped into a one-element
        /// array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // For example, Params = DBNull becomes "" here and then [""] below, so the server
            // always receives an array with at least one element.
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] arr;

            // An array Params passes through unchanged, so the server sees the caller's own
            // elements.
            if (Params is object[])
            {
                arr = (object[])Params;
            }
            else
            {
                arr = new object[1];
                arr[0] = Params;
            }

            object result;


            try
            {
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                // The ref parameter is reset to an empty string after each call, so values the
                // server writes back into arr do not reach the COM caller.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            { throw new COMException(ex.Message); }
            catch (CommunicationException)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Data that is not DBNull is cast to object[] before the try block, so data that is not an
        /// array raises InvalidCastException directly; DBNull becomes [""].
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arreglo;
            if (!(Data is DBNull))
            {
                arreglo = (object[])Data;
            }
            else
            {
                arreglo = new object[1];
                arreglo[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, arreglo);
            }
            catch (FaultException ex)
            { throw new COMException(ex.Message); }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arreglo);
            }
            catch (TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + ex.Message); }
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
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Unlike the other AS_ methods, a dropped connection does not reconnect here; it is
        /// reported at once as a COMException.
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
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        #endregion

        #region "MÉTODOS PÚBLICOS (KACTUS)"

        /// <summary>
        /// Opens the server session on the current channel; it must follow Set_Appserver and come
        /// before the other operations, because the contract requires a session.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the cast and the call, so even a failed login replaces
                // the data that later re-logins use.
                g_data_in = p_data_in;
                object[] data = (object[])p_data_in;
                
                object[] p_data_outtemp;
                int resultado = com.ProgramLogin(data, out p_data_outtemp, out p_txtError);
                p_data_out = p_data_outtemp;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Connection failures do not throw here: the caller gets 0 with the error text,
                // and InicializaServer, which checks only for 1, goes on to the retry.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            { 
                throw new COMException(ex.Message); 
            }
        }

        /// <summary>
        /// A DBNull input is sent as [""]; any other value must be an object[], and that cast is
        /// outside the try block.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data;
            if (pDataIN is DBNull)
            {
                data = new object[1];
                data[0] = "";
            }
            else
            {
                data = (object[])pDataIN;
            }

            try
            {
                object[] pDataOUTTemp;
                int resultado = com.Generic(data, out pDataOUTTemp);
                pDataOUT = pDataOUTTemp;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // This method never reconnects; both timeouts and dropped connections report the
                // inactivity message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Returns the server's current date and time; on any failure it throws instead of
        /// returning a default date.
        /// </summary>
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
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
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
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// A non-array pArrPrograma fails in the cast inside the try block, so it surfaces as a
        /// COMException that carries the InvalidCastException type name.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] arrprograma = (object[])pArrPrograma;
                object[] pDataOUTTemp;
                com.BuscarPathProgramaArreglo(arrprograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUTTemp);
                pDataOUT = pDataOUTTemp;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// Returns the server's result unchanged and does not reconnect on failure.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] arrparams = (object[])pDataIN;
                return com.GenerarRMT(arrparams);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }


        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arrparams = (object[])pDataIN;
                com.AsignaEmpresa(arrparams);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// The only KACTUS-region method that retries: after a dropped connection or a timeout it
        /// logs in again and repeats the SQL once, with the same input cast again.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] data = (object[])pDataIN;
                object[] pDataOUTTemp;
                int resultado = com.EjecutarSQL(data, out pDataOUTTemp, out pStError);
                pDataOUT = pDataOUTTemp;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // If the replayed login returns 1, InicializaServer throws its error text and the
                // SQL is not retried.
                InicializaServer();
                object[] data = (object[])pDataIN;
                object[] pDataOUTTemp;
                int resultado = com.EjecutarSQL(data, out pDataOUTTemp, out pStError);
                pDataOUT = pDataOUTTemp;
                return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] data = (object[])pDataIN;
                object[] pDataOUTTemp;
                int resultado = com.EjecutarSQL(data, out pDataOUTTemp, out pStError);
                pDataOUT = pDataOUTTemp;
                return resultado;
            }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        #endregion

        #region "FUNCIONES GENERALES"
        /// <summary>
        /// Needs both Set_Appserver and ProgramLogin to have run before; otherwise g_host, g_port
        /// and g_data_in are unset and the reconnect fails.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // ProgramLogin swallows channel failures and returns 0, so only a login the server
            // refuses with 1 stops the retry here.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        /// <summary>
        /// Replaces the channel, aborting the previous one and its server session: after a dropped
        /// connection Close would throw or wait. Each new channel starts a session that needs
        /// ProgramLogin before use.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // The previous channel has been aborted, so the new one starts without a session until
            // ProgramLogin runs on it.
            com = new ServiceWrapper<IKFdPargeWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Releases the channel without clearing the field; a faulted WCF channel must be aborted,
        /// because Close on it throws.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                // Close waits for a graceful shutdown of the session, which only a channel that is
                // not faulted can complete.
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }

        #endregion
    }
}
