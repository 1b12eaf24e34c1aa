/*
 * Lets a COM caller use a session-based WCF service through a single channel held in com.
 * Set_Appserver must run first to build that channel from an address and service name.
 * ProgramLogin then logs in and keeps its input, so the session can be rebuilt later. Each method
 * calls the matching service operation and turns errors into COMException. For some operations, a
 * CommunicationException or TimeoutException instead triggers InicializaServer, which rebuilds the
 * channel, logs in again with the stored data and repeats the call once. Dispose closes the
 * channel, or aborts it if it is faulted.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KNmSemhnBD.ServiceReference;
using KactusDiscovery;

namespace KNmSemhnBD
{
    /// <summary>
    /// COM interface for the operations beyond IAppServer: login, the generic call, server date,
    /// program path lookup and SQL execution. The COM caller reaches them through a fixed GUID.
    /// </summary>
    [ComVisible(true)]
    [Guid("0DD81B4A-3251-4120-BE2E-F04233A1CD45")]
    public interface IAppServerBridge
    {
        void Set_Appserver(string pStDireccion, string pStServicio);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }

    /// <summary>
    /// Registered under the ProgId below. AutoDual gives COM callers both late-bound access and a
    /// vtable layout for the IAppServer members and the bridge members. Every member dereferences
    /// com, so Set_Appserver has to be called before anything else.
    /// </summary>
    [Guid("B8DB0147-2954-4BED-BB81-AB8CBAD358EC")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KNmSemhnBD.KNmSemhn")]
    public class KNmSemhn : IAppServerBridge, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Text appended to the exception type name when a communication or timeout error is
        /// reported rather than retried. The caller then sees, for example,
        /// "System.TimeoutException" followed by this notice.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Client channel to the service. It is null until Set_Appserver assigns it, and
        /// InicializaServer replaces it.
        /// </summary>
        IKNmSemhnWCF com;
        
        // Work around for keeping data to re-login
        private object g_data_in = null;
        /// <summary>
        /// Receive the output and error text of the automatic re-login in InicializaServer. No
        /// other member reads them.
        /// </summary>
        private object g_data_out = null;
        private string g_Txterror = null;
        /// <summary>
        /// Address and service name kept by Set_Appserver, so InicializaServer can rebuild the
        /// channel without the caller.
        /// </summary>
        private string g_direccion = null;
        private string g_servicio = null;


        /// <summary>
        /// Creates no channel. The COM caller must call Set_Appserver and then ProgramLogin.
        /// </summary>
        public KNmSemhn()
        {

        }

        /// <summary>
        /// Re-establishes the session after the channel failed. It rebuilds the channel from the
        /// stored address and service name, then runs ProgramLogin again with the input of the last
        /// login.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_direccion, g_servicio);
            // Only a login result of 1 throws, carrying the server's error text. ProgramLogin
            // returns 0 when the login call itself hits a communication or timeout error, so that
            // case does not throw here.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        #region IAppServer Members

        /// <summary>
        /// Forwards the update delta. A null result comes back as DBNull.Value, so the COM caller
        /// receives a database null instead of an empty reference.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                return (result == null) ? DBNull.Value : result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // The repeated call runs inside the catch block. If it throws, that exception
                // leaves the method as it is and is not turned into a COMException.
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (result == null) ? DBNull.Value : result;
            } 
            catch (TimeoutException ex)
            {
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (result == null) ? DBNull.Value : result;
            }
            catch (Exception ex)
            {
                // Type name and message are joined with no separator, unlike the bridge methods
                // further down, which put two spaces between them.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Converts the COM arguments to the shapes the service contract needs before forwarding.
        /// It retries once after re-login on communication or timeout errors.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service receives an empty command text instead of null.
            if (CommandText == null) CommandText = "";
            // A database null becomes "", which the next step then wraps into a one-element array.
            if (Params is DBNull) Params = "";

            object[] pars;
            // An existing array goes through unchanged. Any single value is wrapped, so the string
            // "x" becomes { "x" }, and DBNull becomes { "" }.
            if (Params is object[])
                pars = (object[])Params;
            else
            {
                pars = new object[1];
                pars[0] = Params;
            }

            try
            {
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pars, ref OwnerData);
                // Params is reset to "" after the call, so the COM caller never gets back the
                // array the service returned in pars.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pars, ref OwnerData);
                Params = "";
                return result;
            } 
            catch (TimeoutException ex)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pars, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data must be a DBNull or an object array. The cast sits outside the try, so any other
        /// value raises InvalidCastException without conversion to COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pars;
            if (!(Data is DBNull))
                pars = (object[])Data;
            else
            {
                // A database null is sent as the one-element array { "" }.
                pars = new object[1];
                pars[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, pars);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Only communication errors are retried here. A timeout is reported to the caller
                // with the inactivity message.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pars);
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
        /// Takes no arguments. A communication error is retried once after re-login; a timeout is
        /// reported with the inactivity message.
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
        /// OwnerData is passed by reference, so whatever the service returns in it reaches the COM
        /// caller.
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
        /// Same error handling as AS_GetParams: communication errors trigger one re-login and
        /// retry, timeouts are reported.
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
        /// Never retries. Communication errors are passed on with their own message, and timeouts
        /// with the inactivity message.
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

        #endregion
        
        #region Additional API Functions
        /// <summary>
        /// Records the address and service name before building the channel, so a later
        /// InicializaServer reconnects to the same endpoint. The new channel replaces com.
        /// </summary>
        public void Set_Appserver(string pStDireccion, string pStServicio)
        {
            g_direccion = pStDireccion;
            g_servicio = pStServicio;
            
            com = new ServiceWrapper<IKNmSemhnWCF>(pStDireccion, pStServicio).Channel;
            
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Logs in on the current channel. The input must be an object array, because it is cast
        /// before the call.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so InicializaServer reuses this input even if this login
                // attempt fails.
                g_data_in = p_data_in;

                object[] data_out;

                var result = com.ProgramLogin((object[])p_data_in, out data_out, out p_txtError);
                
                p_data_out = data_out;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // On communication or timeout errors it does not throw. It returns 0 with the
                // exception message as error text and a boxed 0 as output.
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
        /// Sends an arbitrary request. A database null is turned into { "" }, and any other value
        /// must be an object array. Errors are never retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pars;
            if (pDataIN is DBNull)
            {
                pars = new object[1];
                pars[0] = "";
            }
            else
                pars = (object[])pDataIN;

            try
            {
                object[] psDataOUT;

                var result = com.Generic(pars, out psDataOUT);

                pDataOUT = psDataOUT;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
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

        /// <summary>
        /// Asks the service for its date. From this method on, error messages separate the type
        /// name from the text with two spaces.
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
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the program code. Errors of all kinds become COMException, with no retry.
        /// </summary>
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

        /// <summary>
        /// The program argument must be an object array. The result array is returned through
        /// pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] psDataOUT;

                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out psDataOUT);

                pDataOUT = psDataOUT;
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
        /// Returns the service's integer result unchanged. The input is cast to an object array.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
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
        /// Forwards the input as an object array and returns nothing. Failures surface as
        /// COMException.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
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
        /// Retries once after re-login on both communication and timeout errors, like
        /// AS_ApplyUpdates. The input is cast again for the repeated call.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] psDataOUT;
                var result = com.EjecutarSQL((object[])pDataIN, out psDataOUT, out pStError);
                pDataOUT = psDataOUT;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                object[] psDataOUT;
                var result = com.EjecutarSQL((object[])pDataIN, out psDataOUT, out pStError);
                pDataOUT = psDataOUT;
                return result;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                object[] psDataOUT;
                var result = com.EjecutarSQL((object[])pDataIN, out psDataOUT, out pStError);
                pDataOUT = psDataOUT;
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Aborts a faulted channel instead of closing it, because closing a faulted WCF channel
        /// throws. Without a prior Set_Appserver there is nothing to release.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
                
        }
        #endregion
    }

}
