/*
 * Exposes a COM object that forwards each call to a sessionful WCF service through the channel
 * held in com, wrapping every failure in a COMException for the COM caller. Set_Appserver must run
 * first to build the channel, and ProgramLogin should follow so its input is stored. When some
 * calls hit a CommunicationException, InicializaServer rebuilds the channel from the stored server
 * and service and replays the stored login before the call is tried once more. Which calls
 * reconnect, retry or just report differs per method and per exception type.
 */
using KactusDiscovery;
using KSoSaludBD.ServiceReference;
using System;
using System.Runtime.InteropServices;

namespace KSoSaludBD
{
    /// <summary>
    /// These fixed GUID and ProgId values are the identity COM clients register and bind to;
    /// changing them breaks existing registrations. AutoDual exposes a class interface usable by
    /// both early and late binding clients.
    /// </summary>
    [Guid("E3ED5F53-DD79-4CCD-8A1B-6C2E5B4586AF")]
    [ProgId("KSoSaludBD.KSoSalud")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KSoSalud : IKSoSalud, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Interface Home donde están todas propiedades y métodos expuestos a
        /// cliente WCF
        /// </summary>
        IKSoSaludWCF com;
        /// <summary>
        /// Appended to the exception type name for timeout and connection errors, so the caller
        /// sees for example "System.TimeoutException" followed directly by this text; some methods
        /// put two spaces between them.
        /// </summary>
        const string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Login input kept from the last ProgramLogin call so InicializaServer can replay it on a
        /// new channel.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Server and service kept from Set_Appserver so a lost channel can be rebuilt with the
        /// same endpoint.
        /// </summary>
        private string g_Servidor;
        private string g_Servicio;

        public KSoSalud() { }

        /// <summary>
        /// Creates a fresh channel, which starts a new session, and logs in again with the stored
        /// data. A ProgramLogin result of 1 means failure, including a connection or timeout error
        /// during the login itself, and becomes a COMException carrying the error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_Servidor, g_Servicio);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }

        }

        /// <summary>
        /// Sends a delta of changes to the named provider. On a connection error it reconnects and
        /// retries once; an exception from that retry is not caught here and reaches the caller
        /// unwrapped.
        /// </summary>
        public Object AS_ApplyUpdates(String ProviderName, Object Delta, Int32 MaxErrors, out Int32 ErrorCount,
            ref Object OwnerData)
        {

            Object DataReturn;

            try
            {

                DataReturn = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is turned into DBNull.Value so the COM caller receives a null
                // variant instead of an empty reference.
                if (DataReturn == null)
                {
                    return DBNull.Value;
                }

                return DataReturn;
            }
            catch (System.ServiceModel.FaultException Ex)
            {

                // FaultException derives from CommunicationException, so it is caught first: a
                // fault reported by the service is passed on with only its message and does not
                // trigger a reconnect.
                throw new COMException(Ex.Message);

            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                DataReturn = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (DataReturn == null)
                {
                    return DBNull.Value;
                }

                return DataReturn;
            }
            catch (System.TimeoutException Ex)
            {
                // After a timeout the channel is rebuilt for later calls, but this call is not
                // repeated; the caller gets the inactivity message.
                InicializaServer();
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                // Any other exception, including a NullReferenceException when Set_Appserver was
                // never called, is reported as its type name followed directly by its message.
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public Object AS_GetRecords(String ProviderName, Int32 Count, out Int32 RecsOut, Int32 Options,
            String CommandText, ref object Params, ref Object OwnerData)
        {

            Object[] XParams;
            object DataReturn;

            // The service receives an empty string rather than null for a missing command.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // A DBNull parameter becomes an empty string and is then wrapped below, so the service
            // receives a one element array holding "".
            if (Params is System.DBNull)
            {
                Params = "";
            }

            // Arrays pass through as they are; any single value is wrapped, for example the number
            // 5 becomes an array with 5 as its only element.
            if (Params is object[] && !(Params is System.DBNull))
            {
                XParams = (object[])Params;
            }
            else
            {
                XParams = new object[1];
                XParams[0] = Params;
            }

            try
            {

                DataReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref XParams,
                    ref OwnerData);
                // After the call the caller's Params is always set to an empty string; values the
                // service writes back into XParams are not copied to it.
                Params = "";
                return DataReturn;
            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                DataReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref XParams,
                    ref OwnerData);
                Params = "";
                return DataReturn;
            }
            catch (System.TimeoutException)
            {
                // Unlike the other methods, a timeout here reconnects and retries the request
                // once, returning its data if the retry succeeds.
                InicializaServer();
                DataReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref XParams,
                    ref OwnerData);
                Params = "";
                return DataReturn;
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public Object AS_DataRequest(String ProviderName, Object Data)
        {

            Object[] XParams;

            // Any non DBNull value is cast to an object array outside the try block, so a value of
            // another type throws InvalidCastException directly to the caller instead of a
            // COMException.
            if (!(Data is System.DBNull))
            {
                XParams = (Object[])Data;
            }
            else
            {
                XParams = new object[1];
                XParams[0] = "";
            }

            try
            {

                return com.AS_DataRequest(ProviderName, XParams);

            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and retries once; a second failure is not wrapped.
                InicializaServer();

                return com.AS_DataRequest(ProviderName, XParams);
            }
            catch (System.TimeoutException Ex)
            {
                // A timeout is reported without reconnecting the channel.
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public Object AS_GetProviderNames()
        {

            try
            {

                return com.AS_GetProviderNames();

            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same single reconnect and retry as the other AS_ methods.
                InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public Object AS_GetParams(String ProviderName, ref Object OwnerData)
        {

            try
            {
                // OwnerData is passed by reference so the value set by the service comes back to
                // the COM caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }

        }

        public Object AS_RowRequest(String ProviderName, Object Row, System.Int32 RequestType, ref Object OwnerData)
        {

            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and repeats the row request once with the same arguments.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public void AS_Execute(String ProviderName, String CommandText, ref object Params, ref Object OwnerData)
        {

            try
            {
                // This method never reconnects: a connection error is passed to the caller with
                // its own message.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.Message);

            }
            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }

        }

        /// <summary>
        /// Must be called before any other method, since every call goes through com. Calling it
        /// again replaces the channel without closing the previous one.
        /// </summary>
        public void Set_Appserver(String pServidor, String pServicio)
        {
            g_Servidor = pServidor;
            g_Servicio = pServicio;
            // The Channel of the wrapper built for this server and service becomes the proxy for
            // all later calls.
            com = new ServiceWrapper<IKSoSaludWCF>(pServidor, pServicio).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Releases the channel when one was created.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel is aborted because closing it would throw; a healthy one is
                // closed normally.
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                else { 
                ((System.ServiceModel.IClientChannel)com).Close();
                }
            }
        }

        #region "Metodos que utilizan la interfaz del ProgramLogin"

        /// <summary>
        /// Ejemplo de metodo con dos parametros de salida
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call, so it is kept for reconnection even when
                // this login fails.
                g_data_in = p_data_in;
                object[] data_in = (object[])p_data_in;
                object[] data_Out;

                // The service's integer result is returned unchanged; InicializaServer treats 1 as
                // failure.
                int valor = com.ProgramLogin(data_in, out data_Out, out p_txtError);
                p_data_out = data_Out;
                return valor;

            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                // Connection and timeout errors are not thrown: the method reports failure by
                // returning 1, with the exception message as the error text and a boxed 0 as the
                // output.
                p_data_out = 0;
                p_txtError = Ex.Message;
                return 1;
            }
            catch (System.TimeoutException Ex)
            {
                p_data_out = 0;
                p_txtError = Ex.Message;
                return 1;
            }
            catch (Exception Ex)
            {
                // Other errors carry only the message, without the exception type name.
                throw new COMException(Ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Ejemplo de método con parámetros simples
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {

            Object[] XpDataIN;

            // DBNull input becomes a one element array holding an empty string.
            if (pDataIN is System.DBNull)
            {
                XpDataIN = new object[1];
                XpDataIN[0] = "";
            }
            else
            {
                // This cast runs outside the try block, so a non array value throws
                // InvalidCastException to the caller unwrapped.
                XpDataIN = (object[])pDataIN;
            }

            try
            {
                object[] data_out;

                int iRta = com.Generic(XpDataIN, out data_out);
                pDataOUT = data_out;
                return iRta;

            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {

                // This method does not reconnect; a connection error is reported with the
                // inactivity message.
                throw new COMException(Ex.GetType().FullName + Message);

            }
            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        /// <summary>
        /// Returns the date and time as given by the service. Errors are reported as the exception
        /// type name, two spaces and then the message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // No reconnect is attempted for this call on any error.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }

        }
        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua,
           string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // The cast is inside the try block, so an input that is not an object array is
                // reported as a COMException naming InvalidCastException.
                object[] Data_In = (object[])pArrPrograma;
                object[] Data_out;

                com.BuscarPathProgramaArreglo(Data_In, pStParams, pStTipUsua, pStCodUsua, out Data_out);
                // The array returned by the service is handed back as a plain object for the COM
                // caller.
                pDataOUT = Data_out;
                return;
            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        /// <summary>
        /// GenerarRMT
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Same conversion as the other array methods; the service's integer result is
                // returned unchanged.
                object[] Data_In = (object[])pDataIN;

                return com.GenerarRMT(Data_In);
            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // A null input passes the cast and is sent to the service as null.
                object[] Data_In = (object[])pDataIN;

                com.AsignaEmpresa(Data_In);
                return;
            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }


        /// <summary>
        /// Sends the input array to the service and returns its integer result, with the output
        /// rows and error text passed back through the out parameters.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            object[] Data_In;
            object[] Data_out;
            int iRta;

            try
            {
                Data_In = (object[])pDataIN;
                iRta = com.EjecutarSQL(Data_In, out Data_out, out pStError);
                pDataOUT = Data_out;
                return iRta;

            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // On a connection error it reconnects and replays the same input once; a failure
                // in that retry is not wrapped.
                InicializaServer();
                Data_In = (object[])pDataIN;
                iRta = com.EjecutarSQL(Data_In, out Data_out, out pStError);
                pDataOUT = Data_out;
                return iRta;
            }
            catch (System.TimeoutException Ex)
            {
                // A timeout rebuilds the channel for later calls but does not repeat this
                // statement, so the caller must run it again.
                InicializaServer();
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }
    }

    /// <summary>
    /// Interfaz que expone los métodos que se pueden utilizar
    /// </summary>
    [Guid("26658063-C07E-4229-AFC7-5CD000420F15")]
    [ComVisible(true)]
    public interface IKSoSalud
    {
        /// <summary>
        /// Lists only the methods outside the AS_ group; the AS_ methods reach COM through the
        /// class interface and the Midas.IAppServer implementation.
        /// </summary>
        void Set_Appserver(String pServidor, String pServicio);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua,
           string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }
}
