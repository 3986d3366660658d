/*
 * Exposes a WCF service to COM clients: each public method forwards its arguments to the service
 * channel in com and returns the service's result, turning WCF errors into COMException.
 * Set_Appserver must run first, because it builds the channel and stores the server values.
 * ProgramLogin keeps its input in g_data_in. After a CommunicationException, several methods call
 * InicializaServer, which rebuilds the channel from the stored values, replays that login and then
 * repeats the failed call once. The AS_ methods are not declared in IKAcMreno; they implement
 * Midas.IAppServer, which the class also implements.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KAcMrenoBD
{
    //--- Define a managed interface that is visible from COM. ---
    [ComVisible(true), Guid("FAFE4DD8-E101-46F4-B11F-1DEA97C2AC8C")]
    public interface IKAcMreno
    {
        //-----------------------------------------------------------------------------
        #region catalogo
        void Set_Appserver(string valueA, string valueB);

        /// <summary>
        /// The implementation returns 0 with an error text, instead of throwing, when the channel
        /// fails to communicate or times out.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError);
        //Funcion que pone en ejecucion el programa

        int Generic(object pDataIN,
            out object pDataOUT);
        //Funcion Generica

		// Retorna la fecha de la base de datos
		DateTime BuscarFechaServidor();

		void ActualizarSalidas(String pStCodProg);

		/// <summary>
		/// pArrPrograma has to hold an object array, because the implementation casts it before
		/// sending it.
		/// </summary>
		void BuscarPathProgramaArreglo(Object pArrPrograma,
			String pStParams,
			String pStTipUsua,
			String pStCodUsua,
			out object pDataOUT);

		int GenerarRMT(object pDataIN);

		void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN,
            out object pDataOUT,
            out String pStError);

        #endregion catalogo
        //-----------------------------------------------------------------------------
    }

    //--- Implement that interface as "KAcMreno" ---

    [ComVisible(true), Guid("5605960C-B031-4BE3-9F17-3B30457D87D8"),
    ClassInterface(ClassInterfaceType.AutoDual), ProgId("KAcMrenoBD.KAcMreno")]

    public class KAcMreno : IKAcMreno, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended to exception type names for communication and timeout failures, so the COM
        /// caller sees the type followed by this text.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs, so every forwarding method before that fails with a
        /// NullReferenceException, which is then reported as a COMException.
        /// </summary>
        private KAcMrenoBD.ServiceReference.IKAcMrenoWCF com;
        /// <summary>
        /// Kept so that InicializaServer can log in again on a new channel with the same data the
        /// caller last sent to ProgramLogin.
        /// </summary>
        private Object g_data_in;
        private Object g_data_out;
        private String g_Txterror;
        /// <summary>
        /// This and g_puerto hold the last values given to Set_Appserver, which InicializaServer
        /// reuses when it rebuilds the channel.
        /// </summary>
        private String g_servidor;
        private String g_puerto;

        /// <summary>
        /// Creates no channel; the COM client has to call Set_Appserver before any service call.
        /// </summary>
        public KAcMreno()
        {
        }

        //----------------------------------------------------------------------
        #region AS_ApplyUpdates
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // A CommunicationException causes one retry on a rebuilt channel. That retry runs
            // inside the catch block, so a second failure escapes with its own exception type and
            // is not turned into a COMException.
            try
            {
                Object StReturn = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller receives a null variant
                // rather than an empty one.
                if (StReturn == null)
                    return DBNull.Value;
                else
                    return (StReturn);
            }
            catch (FaultException error)
            {
                // The fault text from the service is passed on unchanged, with no type name in
                // front of it.
                throw new COMException(error.Message);
            }
            catch (CommunicationException error2)
            {
                InicializaServer();
                Object StReturn = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (StReturn == null)
                    return DBNull.Value;
                else
                    return (StReturn);

            }
            catch (TimeoutException error3)
            {
                // The server may already have applied the delta, so a timeout is not retried.
                throw new COMException(error3.GetType().FullName + Message);
            }
            catch (Exception error)
            {
                // Any other failure, such as a null channel, is reported as its full type name
                // followed directly by its message.
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }
        #endregion AS_ApplyUpdates
        //----------------------------------------------------------------------

        //----------------------------------------------------------------------
        #region AS_GetRecords
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";
            // A DBNull from COM is turned into a string here, so the next check wraps it: Params =
            // DBNull becomes objParams = {""}.
            if (Params is DBNull)
                Params = "";
            Object[] objParams;
            // An array is passed through as it is; any other value is wrapped in a one-element
            // array. For example Params = 5 gives {5}, and a null Params gives {null}.
            if ((Params is Object[]) && !(Params is DBNull))
                objParams = (Object[])Params;
            else
            {
                objParams = new Object[1];
                objParams[0] = Params;
            }

            try
            {
                Object StReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                // The caller always gets back an empty string in Params; values the service puts
                // into objParams are not copied back.
                Params = "";
                return StReturn;
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException error2)
            {
                InicializaServer();
                Object StReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return StReturn;
            }
            catch (TimeoutException error3)
            {
                // Unlike AS_ApplyUpdates, this read-only call also rebuilds the channel and
                // retries after a timeout.
                InicializaServer();
                Object StReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return StReturn;
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }
        #endregion AS_GetRecords
        //----------------------------------------------------------------------

        //----------------------------------------------------------------------
        #region AS_DataRequest
        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] objData;

            // The cast runs before the try, so a non-array value throws InvalidCastException
            // rather than COMException. A null Data passes through as a null array.
            if (!(Data is DBNull))
                objData = (Object[])Data;
            else
            {
                // DBNull is sent to the service as the one-element array {""}.
                objData = new Object[1];
                objData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException error2)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (TimeoutException error3)
            {
                throw new COMException(error3.GetType().FullName + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }
        #endregion AS_DataRequest
        //----------------------------------------------------------------------

        //----------------------------------------------------------------------
        #region AS_GetProviderNames
        public object AS_GetProviderNames()
        {
            // This call takes no arguments, so it can be retried on a new channel with nothing to
            // rebuild.
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException error2)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException error3)
            {
                throw new COMException(error3.GetType().FullName + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }
        #endregion AS_GetProviderNames
        //----------------------------------------------------------------------

        //----------------------------------------------------------------------
        #region AS_GetParams
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException error2)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException error3)
            {
                throw new COMException(error3.GetType().FullName + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }
        #endregion AS_GetParams
        //----------------------------------------------------------------------

        //----------------------------------------------------------------------
        #region AS_RowRequest
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException error2)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException error3)
            {
                throw new COMException(error3.GetType().FullName + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }
        #endregion AS_RowRequest
        //----------------------------------------------------------------------

        //----------------------------------------------------------------------
        #region AS_Execute
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException error2)
            {
                // Communication failures are not retried here; only the message is passed on,
                // without a type name.
                throw new COMException(error2.Message);
            }
            catch (TimeoutException error3)
            {
                throw new COMException(error3.GetType().FullName + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }
        #endregion AS_Execute
        //----------------------------------------------------------------------

        //----------------------------------------------------------------------
        #region Funciones de acceso a la base de datos a travez del servicio

        public int ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError)
        {
            try
            {
                // Stored before the cast, so a value that is not an array is still kept for
                // InicializaServer to replay.
                g_data_in = p_data_in;

                Object[] objData = (Object[])p_data_in;

                Object[] RsOut;

                int TxReturn = com.ProgramLogin(objData, out RsOut, out p_txtError);

                p_data_out = (RsOut);

                return TxReturn;
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException error2)
            {
                // The caller gets 0 as the result and as p_data_out, with the WCF message in
                // p_txtError; InicializaServer relies on this return instead of an exception.
                p_data_out = 0;
                p_txtError = error2.Message;
                return 0;
            }
            catch (TimeoutException error3)
            {
                p_data_out = 0;
                p_txtError = error3.Message;
                return 0;
            }
            catch (Exception error)
            {
                throw new COMException(error.Message);
            }
        }

        public int Generic(object pDataIN,
            out object pDataOUT)
            
        {
            Object[] objData;

            // The cast in the else branch runs before the try, so a value that is neither DBNull
            // nor an object array escapes as InvalidCastException.
            if (pDataIN is DBNull)
            {
                objData = new Object[1];
                objData[0] = "";
            }
            else
                objData = (Object[])pDataIN;

            try
            {
                Object[] ArrOut;

                int TxReturn = com.Generic(objData, out ArrOut);

                pDataOUT = ArrOut;

				return TxReturn;
			}
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException error2)
            {
                // Generic is never retried: communication failures and timeouts both become a
                // COMException made of the type name followed by Message.
                throw new COMException(error2.GetType().FullName + Message);
            }
            catch (TimeoutException error3)
            {
                throw new COMException(error3.GetType().FullName + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException error2)
            {
                // The type name and the text are joined with two spaces, for example
                // "System.ServiceModel.CommunicationException  " followed by Message.
                throw new COMException(error2.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException error3)
            {
                throw new COMException(error3.GetType().FullName + "  " + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }
        }

        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException error2)
            {
                throw new COMException(error2.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException error3)
            {
                throw new COMException(error3.GetType().FullName + "  " + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }
        }


        public void BuscarPathProgramaArreglo(Object pArrPrograma,
            String pStParams,
            String pStTipUsua,
            String pStCodUsua,
            out object pDataOUT)
        {

            try
            {

                // The cast is inside the try, so a value that is not an array reaches the COM
                // caller as "System.InvalidCastException  " followed by its message.
                Object[] objArrPrograma = (Object[])pArrPrograma;

                Object[] ArrOut;

                com.BuscarPathProgramaArreglo(
                    objArrPrograma,
                    pStParams,
                    pStTipUsua,
                    pStCodUsua,
                    out ArrOut);

                pDataOUT = ArrOut;
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException error2)
            {
                throw new COMException(error2.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException error3)
            {
                throw new COMException(error3.GetType().FullName + "  " + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }
        }

        public int GenerarRMT(object pDataIN){
            try
            {
                // A null pDataIN is cast to a null array and sent to the service as it is.
                Object[] objData = (Object[])pDataIN;

                return com.GenerarRMT(objData);
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException error)
            {
                throw new COMException(error.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException error)
            {
                throw new COMException(error.GetType().FullName + "  " + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }

        }

		public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The call returns nothing, so failures surface only as COMException from the
                // catch blocks below.
                Object[] objData = (Object[])pDataIN;
				com.AsignaEmpresa(objData);
            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException error2)
            {
                throw new COMException(error2.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException error3)
            {
                throw new COMException(error3.GetType().FullName + "  " + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }
        }

        public int EjecutarSQL(object pDataIN,
            out object pDataOUT,
            out String pStError)
        {
            
            try
            {
                Object[] objData = (Object[])pDataIN;

                Object[] RsOut;

                int TxReturn = com.EjecutarSQL(objData,
                    out RsOut, out pStError);

                pDataOUT = (RsOut);

                return TxReturn;

            }
            catch (FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (CommunicationException error2)
            {
                // If the repeated login in InicializaServer fails, it throws a COMException and
                // the statement is not sent a second time. Otherwise the same pDataIN is cast and
                // run once more on the new channel.
                InicializaServer();
                Object[] objData = (Object[])pDataIN;

                Object[] RsOut;

                int TxReturn = com.EjecutarSQL(objData,
                    out RsOut, out pStError);

                pDataOUT = (RsOut);

                return TxReturn;
            }
            catch (TimeoutException error3)
            {
                // The server may already have run the statement, so a timeout is not retried.
                throw new COMException(error3.GetType().FullName + "  " + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }
        }

        #endregion Funciones de acceso a la base de datos a travez del servicio
        //----------------------------------------------------------------------

        //-----------------------------------------------------------------
        #region Metodos de uso interno del proxy

        private void InicializaServer()
        {
            // The channel is rebuilt with the last address values. Set_Appserver must have run at
            // least once, or both values are null. Set_Appserver aborts the old channel.
            Set_Appserver(g_servidor, g_puerto);
            // ProgramLogin reports failed communication by returning 0, not by throwing, and
            // leaves the new channel faulted, so that state counts as a failed login too.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1
                || ((IClientChannel)com).State == CommunicationState.Faulted)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            // Stored before the channel is built, so InicializaServer can still try the same
            // values again if building the channel throws.
            g_servidor = valueA;
            g_puerto = valueB;
            // Abort drops the old channel at once, without sending a close to the service; Close
            // is used only in Dispose.
            if (com != null)
                ((IClientChannel)com).Abort();
            // The new channel replaces com for every later call, including the retries made during
            // a reconnect.
            com = new KactusDiscovery.ServiceWrapper<KAcMrenoBD.ServiceReference.IKAcMrenoWCF>(valueA, valueB).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            // A faulted channel has to be aborted, because Close on a faulted WCF channel throws;
            // so is one whose Close fails. Channels replaced during reconnects were aborted by
            // Set_Appserver.
            if (com != null)
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    try
                    {
                        ((IClientChannel)com).Close();
                    }
                    catch (CommunicationException)
                    {
                        ((IClientChannel)com).Abort();
                    }
                    catch (TimeoutException)
                    {
                        ((IClientChannel)com).Abort();
                    }
        }

        #endregion Metodos de uso interno del proxy
        //-----------------------------------------------------------------

    }
}
