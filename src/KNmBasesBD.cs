/*
 * Exposes a sessionful WCF service to COM callers by forwarding each call through the channel held
 * in com. It converts COM variants such as DBNull, null or single values into the object[] shapes
 * the contract expects, and returns the results as objects. Set_Appserver must run first to build
 * the channel, and ProgramLogin keeps its input so InicializaServer can later rebuild the channel
 * and log in again. AS_ApplyUpdates and EjecutarSQL reconnect and retry once after a communication
 * failure or timeout. ProgramLogin reports such failures as -1. The other methods rethrow failures
 * as COMException, mostly with the fixed Message text for connectivity failures.
 */
namespace KNmBasesBD
{
    using System;
    using Midas;
    using System.Runtime.InteropServices;
    using System.ServiceModel;

    using KNmBasesBD.ServiceReference;

    /// <summary>
    /// The fixed Guid identifies this interface to COM, so it must stay the same for clients
    /// registered against it.
    /// </summary>
    [ComVisible(true), Guid("26D22E8F-76B1-4F0A-96C8-617E7396C8D1")]
    public interface IKNmBases
    {
        /// <summary>
        /// Both strings go unchanged to the wrapper that builds the channel, and are also kept so a
        /// reconnect can rebuild it.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// p_data_in must be an object[]. It is kept for replay on reconnect, and the result is the
        /// service's code, or -1 on a connectivity failure.
        /// </summary>
        Int32 ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        /// <summary>
        /// A DBNull input is sent as a one-element array holding an empty string.
        /// </summary>
        Int32 Generic(object pDataIN, out object pDataOUT);
        /// <summary>
        /// Retorna la fecha del servidor.
        /// </summary>
        /// <returns>Fecha del servidor.</returns>
        DateTime BuscarFechaServidor();
        /// <summary>
        /// Actualiza las salidas del programa indicado.
        /// </summary>
        void ActualizarSalidas(string pStCodProg);
        /// <summary>
        /// Busca los parametros para programas que tienen definida un arreglo de buscqueda
        /// </summary>
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        /// <summary>
        /// Procedimiento para generar RMTs
        /// </summary>
        int GenerarRMT(object pDataIN);
        /// <summary>
        /// Permite asignar el número de la empresa
        /// </summary>
        void AsignaEmpresa(object pDataIN);
        /// <summary>
        /// Permite ejecutar SQL´s
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual also exposes the class's own public members to COM, and ProgId lets COM clients
    /// create it by name as well as by Guid.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual), Guid("4996D55D-8554-4D44-A580-6669FF547770"), ProgId("KNmBasesBD.KNmBases")]
    [ComVisible(true)]
    public class KNmBases : IKNmBases, IAppServer, IDisposable
    {
        /// <summary>
        /// The channel to the service is null until Set_Appserver runs and is replaced on each
        /// reconnect. A call made before then throws NullReferenceException, which the general
        /// catch wraps in a COMException.
        /// </summary>
        private IKNmBasesWCF com;
        /// <summary>
        /// The last login input, replayed by InicializaServer after the channel is rebuilt.
        /// </summary>
        private object g_data_in = null;
        private object g_data_out = null;
        /// <summary>
        /// The error text from a replayed login, used as the exception message when that login
        /// fails.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// The last values given to Set_Appserver, reused by InicializaServer to rebuild the
        /// channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// No channel is built here, so Set_Appserver has to run before any other member.
        /// </summary>
        public KNmBases()
        {
        }

        /// <summary>
        /// A fixed Spanish text telling the user to close the application and retry. Most methods
        /// use it as the COMException message on a CommunicationException or TimeoutException, in
        /// place of the WCF text.
        /// </summary>
        private string Message = "Ha ocurrido una falla de conectividad de Internet/Red, por favor cierre esta aplicación e intente nuevamente.";

        /// <summary>
        /// Rebuilds the channel from the last values given to Set_Appserver and sends the last
        /// ProgramLogin input again, so the new session is logged in before the failed call is
        /// retried. Both must have been called once first. Only a nonzero login result turns into a
        /// COMException carrying the login's error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // Keeps both values so InicializaServer can rebuild the channel later. Each call
            // closes, as Dispose does, and replaces the channel held in com.
            Dispose();
            com = new KactusDiscovery.ServiceWrapper<IKNmBasesWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Forwards the call and maps a null result to DBNull.Value, so the COM caller gets a
        /// variant rather than a null reference.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object p = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return p == null ? System.DBNull.Value : p;
            }
            catch (FaultException ex)
            {
                // Faults keep their own text. FaultException derives from CommunicationException,
                // so this catch must stay above that one, or faults would trigger a reconnect.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel, logs in again and retries once. An exception thrown inside
                // a catch block is not handled by its sibling catches, so a second failure reaches
                // the caller unwrapped.
                InicializaServer();
                object p = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return p == null ? System.DBNull.Value : p;
            }
            catch (TimeoutException)
            {
                // A timeout takes the same single reconnect-and-retry path.
                InicializaServer();
                object p = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return p == null ? System.DBNull.Value : p;
            }
            catch (Exception ex)
            {
                // The message is the exception's type name followed directly by its text, with no
                // separator, e.g. System.NullReferenceException then its message when com is null.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null) CommandText = string.Empty;
            // DBNull becomes an empty string, which the next step then wraps as { "" }.
            if (Params is System.DBNull) Params = "";

            object[] LstrParams;
            // The contract takes an object[] by ref. Any other value, null included, is wrapped as
            // a one-element array, so null is sent as { null }.
            if (Params is object[])
                LstrParams = (object[])Params;
            else
                LstrParams = new object[1] { Params };
            try
            {
                object p = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref LstrParams, ref OwnerData);
                // After success Params is reset to an empty string, so the caller gets back
                // neither its own parameters nor any the service wrote into LstrParams.
                Params = "";
                return p;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Connectivity failures here are not retried, and the caller gets the fixed
                // Message text.
                throw new COMException(Message);
            }
            catch (TimeoutException)
            {
                throw new COMException(Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] d;
            // DBNull becomes { "" }, and null passes the cast unchanged. Any other non-array fails
            // the cast, which sits outside the try and so escapes without the COMException
            // wrapping.
            if (Data is System.DBNull)
                d = new object[1] { "" };
            else
                d = (object[])Data;

            try
            {
                return com.AS_DataRequest(ProviderName, d);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                throw new COMException(Message);
            }
            catch (TimeoutException)
            {
                throw new COMException(Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the call with the common error mapping: faults keep their text, connectivity
        /// failures give Message, and anything else gives the type name followed by the text.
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
            catch (CommunicationException)
            {
                throw new COMException(Message);
            }
            catch (TimeoutException)
            {
                throw new COMException(Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Uses the same forwarding and error mapping as AS_GetProviderNames. OwnerData is passed
        /// by ref, so the service's value comes back to the caller.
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
            catch (CommunicationException)
            {
                throw new COMException(Message);
            }
            catch (TimeoutException)
            {
                throw new COMException(Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Uses the same forwarding and error mapping as AS_GetParams, with OwnerData passed back
        /// by ref.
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
            catch (CommunicationException)
            {
                throw new COMException(Message);
            }
            catch (TimeoutException)
            {
                throw new COMException(Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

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
                // A communication failure here surfaces the WCF exception text rather than
                // Message.
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                // A timeout gives the exception type name followed directly by Message, with no
                // separator.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Int32 ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            object[] datOUT;

            try
            {
                // Mantiene el dato para tirarlo en caso de que se reinicie el IIS.
                g_data_in = p_data_in;

                // The input is stored before this cast. A non-array input is therefore kept in
                // g_data_in, and a later replay by InicializaServer fails at the same cast.
                object[] datIN = (object[])p_data_in;

                int res = com.ProgramLogin(datIN, out datOUT, out p_txtError);
                p_data_out = datOUT;
                return res;
            }
            catch (FaultException ex)
            {
                // A fault is thrown, not returned, so a login refused by the service reaches
                // InicializaServer's caller as a COMException, not as a nonzero result.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A communication failure or timeout during login returns -1 with the exception
                // text in p_txtError and 0 in p_data_out, so InicializaServer treats a re-login
                // that fails this way as a failed login and throws.
                p_data_out = 0;
                p_txtError = ex.Message;
                return -1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return -1;
            }
            catch (Exception ex)
            {
                // Unlike the other methods, the message here is the exception text alone, without
                // the type name.
                throw new COMException(ex.Message);
            }
        }

        public Int32 Generic(object pDataIN, out object pDataOUT)
        {
            object[] datIN;
            // DBNull becomes { "" }. Other values must be object[], and a failed cast outside the
            // try escapes unwrapped.
            if (pDataIN is System.DBNull)
                datIN = new object[1] { "" };
            else
                datIN = (object[])pDataIN;

            try
            {
                object[] datOUT;

                int res = com.Generic(datIN, out datOUT);
                pDataOUT = datOUT;
                return res;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A connectivity failure gives the type name followed directly by Message, with no
                // retry.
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
            catch (CommunicationException)
            {
                throw new COMException(Message);
            }
            catch (TimeoutException ex)
            {
                // Timeouts and other errors put two spaces between the type name and the text.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the program code unchanged, with the common error mapping and two spaces after
        /// the type name for other errors.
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
            catch (CommunicationException)
            {
                throw new COMException(Message);
            }
            catch (TimeoutException)
            {
                throw new COMException(Message);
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
                // The cast is inside the try, so a non-array input becomes a COMException with the
                // type name. A null passes the cast and is sent as null.
                object[] arrPrograma = (object[])pArrPrograma;
                object[] datOUT;

                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out datOUT);
                pDataOUT = datOUT;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                throw new COMException(Message);
            }
            catch (TimeoutException)
            {
                throw new COMException(Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result. A timeout gives the type name, two spaces and then
        /// Message, while a communication failure gives Message alone.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] datIN = (object[])pDataIN;

                return com.GenerarRMT(datIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                throw new COMException(Message);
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
                // Uses the same cast rule as BuscarPathProgramaArreglo: a non-array becomes a
                // COMException, and null is sent as is.
                object[] datIN = (object[])pDataIN;

                com.AsignaEmpresa(datIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                throw new COMException(Message);
            }
            catch (TimeoutException)
            {
                throw new COMException(Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] datIN, datOUT;
            int res;

            try
            {
                // A non-array input throws InvalidCastException here, which goes to the general
                // catch and is never retried.
                datIN = (object[])pDataIN;

                res = com.EjecutarSQL(datIN, out datOUT, out pStError);
                pDataOUT = datOUT;
                return res;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // As in AS_ApplyUpdates, reconnects, logs in again and retries once with the same
                // input, so pDataOUT and pStError come from the retry.
                InicializaServer();
                
                // The cast is repeated because, under the language's definite-assignment rules, a
                // variable assigned inside try is not definitely assigned in its catch.
                datIN = (object[])pDataIN;

                res = com.EjecutarSQL(datIN, out datOUT, out pStError);
                pDataOUT = datOUT;
                return res;
            }
            catch (TimeoutException)
            {
                // A timeout takes the same reconnect-and-retry path.
                InicializaServer();

                datIN = (object[])pDataIN;

                res = com.EjecutarSQL(datIN, out datOUT, out pStError);
                pDataOUT = datOUT;
                return res;
            }
            catch (Exception ex)
            {
                // Any other error gives the type name, two spaces and then the exception text.
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// com is not cleared here, so only Set_Appserver supplies a usable channel again after
        /// this runs.
        /// </summary>
        public void Dispose()
        {
            //Cierra la conexión del WCF.
            if (com != null)
            {
                // WCF throws if Close is called on a faulted channel, or on one that lost its
                // connection, so such a channel is aborted instead.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    // Close can still fail on a channel that is not marked Faulted, and Abort then
                    // releases it without throwing.
                    try
                    {
                        ((IClientChannel)com).Close();
                    }
                    catch (CommunicationException)
                    {
                        ((IClientChannel)com).Abort();
                    }
                }
            }
        }
    }
}
