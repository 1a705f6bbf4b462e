/*
 * Acts as a COM-callable proxy that forwards each call to a WCF channel for a remote application
 * server and turns WCF failures into COMException. Set_Appserver must run first to build the
 * channel, and ProgramLogin next, since it records the login data. On a communication error,
 * several methods call InicializaServer. It rebuilds the channel from the saved host and port,
 * replays the saved login, and then repeats the call once; the other methods only report the
 * error. COM values are adapted on the way: DBNull inputs become one-element arrays holding an
 * empty string, and a null AS_ApplyUpdates result becomes DBNull.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using System.ServiceModel;
using KNmNcrteBD.ServiceReference;
using KactusDiscovery;
namespace KNmNcrteBD
{
    /// <summary>
    /// Exposed to COM with an automatically generated dual class interface and a fixed ProgId, so
    /// COM clients can create it by name; it implements both the custom interface and IAppServer.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("C063D458-9E52-4A9D-83E0-35B6A006CFB4")]
    [ProgId("KNmNcrteBD.KNmNcrte")]

    public class KNmNcrte : IKNmNcrte, IAppServer, IDisposable
    {
        /// <summary>
        /// Text placed after the exception type name for timeouts and for some communication
        /// failures; the AS_ methods and Generic join the two with no separator, while the later
        /// methods put two spaces between them.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        
        /// <summary>
        /// Replaced by every Set_Appserver call, which aborts the previous channel.
        /// </summary>
        private IKNmNcrteWCF com;
        /// <summary>
        /// Last input passed to ProgramLogin, kept so InicializaServer can log in again with it;
        /// the replayed login writes its output and error text into the next two fields.
        /// </summary>
        System.Object g_data_in;
        System.Object g_data_out;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused when the channel is rebuilt.
        /// </summary>
        String g_Txterror, g_host, g_port;
        /// <summary>
        /// Creates no channel; Set_Appserver must run before any forwarding call, because com stays
        /// null until then and those calls fail with a COMException.
        /// </summary>
        public KNmNcrte()
        {
        }

        /// <summary>
        /// Relies on Set_Appserver and ProgramLogin having run earlier, so that host, port and
        /// login data are already stored.
        /// </summary>
        private void InicializaServer()
        {
            // Aborts the current channel and opens a new one to the same host and port.
            Set_Appserver(g_host, g_port);
            // A login result of 1, which ProgramLogin also returns on communication or timeout
            // errors, aborts the reconnect with the error text; any other value lets the caller
            // go on and retry the call.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) { throw new COMException(g_Txterror); }
        }

        public void Set_Appserver(String host, String port)
        {
            g_host = host;
            g_port = port;
            // Abort drops the old channel at once; Close would try a closing handshake, which
            // throws when the channel is already faulted.
            if (com != null) { ((IClientChannel)com).Abort(); }
            // ServiceWrapper builds the channel from host and port; the result is used as the
            // service contract and, in Dispose, cast to IClientChannel.
            com = new ServiceWrapper<IKNmNcrteWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Sends a client delta to a server provider; a null result is handed back as DBNull.Value
        /// instead of null.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object AS_ApplyUpdates = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (AS_ApplyUpdates == null) { return DBNull.Value; } else { return AS_ApplyUpdates; };
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this clause must come
                // first; otherwise server faults would trigger a reconnect and resend. The
                // server's message is passed on unchanged.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Reconnects and resends once; an error thrown by the reconnect or by this resend
                // is not caught again here.
                InicializaServer();
                object AS_ApplyUpdates = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (AS_ApplyUpdates == null) { return DBNull.Value; } else { return AS_ApplyUpdates; };
            }
            catch (TimeoutException ex)
            {
                // The server may already have applied the delta, so it is not sent again.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Any other error is rethrown as a COMException whose text is the full type name
                // followed directly by the message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Fetches records from a provider; Params is normalized into an object array because the
        /// service contract takes object[] by reference.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                // The service receives an empty string instead of a null command text.
                CommandText = "";
            }
            // DBNull becomes an empty string that the next step wraps, so Params = DBNull gives
            // aParams = {""} and Params = 5 gives aParams = {5}; an existing array is passed as
            // is.
            if (Params is DBNull) { Params = ""; };
            object[] aParams;
            if (Params is object[])
            {
                aParams = (object[])Params;
            }
            else
            {
                aParams = new object[1];
                aParams[0] = Params;
            }
            try
            {
                object AS_GetRecords = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                // After a successful call the caller's Params is reset to an empty string, so
                // values the server writes back into aParams are not returned through it.
                Params = "";
                return AS_GetRecords;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                object AS_GetRecords = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = "";
                return AS_GetRecords;
            }
            catch (TimeoutException ex)
            {
                // Unlike AS_ApplyUpdates, a timeout here also reconnects and repeats the request
                // once.
                InicializaServer();
                object AS_GetRecords = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = "";
                return AS_GetRecords;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Forwards a custom data request; any Data other than DBNull must already be an object
        /// array.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] aParams;
            if (!(Data is DBNull))
            {
                // The cast runs before the try, so input of another type throws
                // InvalidCastException straight to the caller.
                aParams = (object[])Data;
            }
            else
            {
                aParams = new object[1];
                aParams[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, aParams);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {

                // Reconnects and retries once; in this method a timeout is only reported, never
                // retried.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, aParams);

            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Lists provider names; a communication error triggers one reconnect and retry, while a
        /// timeout is only reported.
        /// </summary>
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
            catch (CommunicationException ex)
            {

                InicializaServer();
                return com.AS_GetProviderNames();

            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Returns a provider's parameters, with OwnerData passed to the server and back by
        /// reference; error handling matches AS_GetProviderNames.
        /// </summary>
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
            catch (CommunicationException ex)
            {

                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Forwards a row request with the same reconnect-once rule for communication errors.
        /// </summary>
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
            catch (CommunicationException ex)
            {

                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Runs a provider command; no error path here reconnects, so after a communication failure
        /// the channel is left until another method or Set_Appserver replaces it.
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
            {
                throw new COMException(ex.GetType().FullName + Message);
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
                // Stored before the call, so a later reconnect can replay this login even when
                // this attempt fails.
                g_data_in = p_data_in;
                // Input that is not an object array throws InvalidCastException here, which the
                // general catch turns into a COMException.
                object[] pLdata_in = (object[])p_data_in;
                object[] pDataOUT;
                int ProgramLogin = com.ProgramLogin(pLdata_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return ProgramLogin;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Communication and timeout errors are reported through the return value 1 and
                // error text instead of an exception, so InicializaServer stops with that text.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                // Other errors become a COMException carrying only the message, without the type
                // name used elsewhere.
                throw new COMException(ex.Message);
            }
        }


        /// <summary>
        /// Forwards a generic request; DBNull input becomes {""}, any other input must be an object
        /// array, and no error path reconnects.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDatain;
            if (pDataIN is DBNull)
            {
                pDatain = new object[1];
                pDatain[0] = "";
            }
            else
            {
                // This cast runs outside the try, so input that is not an array throws
                // InvalidCastException straight to the caller.
                pDatain = (object[])pDataIN;
            }
            try
            {
                object[] aDataOUT;
                int Generic = com.Generic(pDatain, out aDataOUT);
                pDataOUT = aDataOUT;
                return Generic;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Communication failures are only reported here; the channel is not rebuilt.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /*Implementación de procedimientos*/
        public DateTime BuscarFechaServidor()
        {
            // Returns the server's date and time; like ActualizarSalidas,
            // BuscarPathProgramaArreglo, GenerarRMT and AsignaEmpresa, it reports each WCF failure
            // as a COMException without reconnecting.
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
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                // The cast sits inside the try, so input that is not an object array ends as a
                // COMException whose text begins with the InvalidCastException type name.
                object[] aArrPrograma = (object[])pArrPrograma;
                object[] aDataOUT;
                com.BuscarPathProgramaArreglo(aArrPrograma, pStParams, pStTipUsua, pStCodUsua, out aDataOUT);
                pDataOUT = aDataOUT;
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
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] aDataIN = (object[])pDataIN;
                // Returns the server's integer result unchanged; input is cast inside the try as
                // in BuscarPathProgramaArreglo.
                return com.GenerarRMT(aDataIN);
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
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] aDataIN = (object[])pDataIN;
                // Passes the array to the server and returns nothing; the server's reply carries
                // no data for the caller.
                com.AsignaEmpresa(aDataIN);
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
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Runs SQL through the server; unlike the methods just above, a communication failure
        /// leads to a reconnect and a single resend, whose own errors are not caught here.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] aDataIN = (object[])pDataIN;
                object[] aDataOUT;
                int EjecutarSQL = com.EjecutarSQL(aDataIN, out aDataOUT, out pStError);
                pDataOUT = aDataOUT;
                return EjecutarSQL;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                // The input is cast again because the array declared in the try block is out of
                // scope in this catch.
                object[] aDataIN = (object[])pDataIN;
                object[] aDataOUT;
                int EjecutarSQL = com.EjecutarSQL(aDataIN, out aDataOUT, out pStError);
                pDataOUT = aDataOUT;
                return EjecutarSQL;
            }
            catch (TimeoutException ex)
            {
                // The server may already have run the statement, so it is not sent again.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void Dispose()
        {
            // Nothing to release when Set_Appserver was never called.
            if (com != null)
            {
                // A faulted channel is aborted, because Close on a faulted WCF channel throws; a
                // healthy one is closed gracefully.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}
