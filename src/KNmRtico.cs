/*
 * Lets COM clients use a WCF service that requires a session. A COM-visible class implements the
 * Midas IAppServer calls and IKNmRtico, and forwards each call through one channel proxy held in
 * com. Set_Appserver must run first to build that channel. ProgramLogin then opens the session and
 * keeps its input, so InicializaServer can rebuild the channel and log in again after a failure.
 * Several methods turn COM values such as DBNull or a single value into the object arrays the
 * contract requires. Most failures are rethrown as COMException, and some data calls retry once
 * after a re-login.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmRticoBD.ServiceReference;
using ValreviaDiscovery;

namespace KNmRticoBD
{
    [Guid("706EAD28-6056-4259-852B-8A66236DC5E4"),
        ClassInterface(ClassInterfaceType.AutoDual),
        ProgId("KNmRticoBD.KNmRtico"),
        ComVisible(true)]
    public class KNmRtico: IKNmRtico, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy for the service. It is null until Set_Appserver runs, and only
        /// Set_Appserver replaces it. While it is null, the forwarding methods hit a
        /// NullReferenceException, which their catch-all blocks rethrow as COMException.
        /// </summary>
        private IKNmRticoWCF com;        
        /// <summary>
        /// Input of the most recent ProgramLogin call, stored even when that login fails;
        /// InicializaServer replays it to open a new session.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        /// <summary>
        /// Error text of the replayed login; InicializaServer throws it as the COMException message
        /// when the replay returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// g_servidor and g_puerto are kept so InicializaServer can rebuild the channel with the same
        /// arguments.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        /// <summary>
        /// Inactivity text reported for timeouts and, in several methods, for communication errors.
        /// It follows the exception's full type name, joined directly in the IAppServer methods and
        /// Generic, and after two spaces in the remaining functions.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        
        /// <summary>
        /// COM activation through the ProgId needs this public parameterless constructor. It leaves
        /// com null, so the client must call Set_Appserver next.
        /// </summary>
        public KNmRtico()
        {
            
        }

        /// <summary>
        /// Rebuilds the channel and logs in again with the saved arguments; runs only from catch
        /// blocks, before a single retry or before a timeout is reported. The retry that follows is
        /// not guarded, so a second failure reaches the COM client as the raw .NET exception.
        /// </summary>
        private void InicializaServer()
        {
            // A new channel is needed because a faulted WCF channel cannot be used again. Since
            // the contract requires a session, the new channel also needs a fresh login.
            Set_Appserver(g_servidor, g_puerto);
            int res = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            // A result of 1 is treated as a failed login. ProgramLogin also returns 1 when the login
            // itself hits a communication error or timeout, so no retry runs without a session.
            if (res == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Stores the server and port for InicializaServer and builds a fresh channel. Because the
        /// contract demands a session, an earlier login does not carry over to the new channel, so
        /// ProgramLogin has to follow.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;            
            // Replaces the channel and aborts the previous one, which may be faulted, so that its
            // connection is released.
            IKNmRticoWCF anterior = com;
            // If creating the new channel throws, com keeps the old channel and that channel is
            // not aborted.
            com = new ServiceWrapper<IKNmRticoWCF>(pStServidor, pStPuerto).Channel;
            // The cast works because WCF channel proxies implement IClientChannel. Abort is used
            // rather than Close because Close on a faulted channel throws.
            if (anterior != null)
                ((IClientChannel)anterior).Abort();
        }

        #region IAppServer Members

        /// <summary>
        /// Retries once after a communication error. After a timeout the service may already have
        /// applied the Delta, so it logs in again but does not send it a second time.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object resp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result becomes DBNull.Value, which COM interop hands to the client as a
                // Null variant rather than Empty.
                if (resp == null) {
                    return DBNull.Value;
                } else {
                    return resp;
                }
            }

            catch (FaultException FaultEx)
            {
                // FaultException derives from CommunicationException, so this clause has to stay
                // above that one. A fault raised by the service is passed on with its message and
                // never triggers a retry.
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object resp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (resp == null) {
                    return DBNull.Value;
                } else {
                    return resp;
                }
            }
            catch (TimeoutException TimeEx)
            {
                InicializaServer();
                // If the re-login returns 1, InicializaServer throws its own COMException carrying
                // the login error, and the client gets that instead of this timeout message.
                throw new COMException(TimeEx.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                // Also catches the NullReferenceException raised when Set_Appserver was never
                // called. The message is the full type name joined directly to the exception text.
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }

        }

        /// <summary>
        /// Normalizes arguments for the contract: a null CommandText becomes "" and Params always
        /// travels as an object array. For example, {1, 2} is sent as it is, the value 5 is sent as
        /// {5}, and DBNull is sent as {""}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count,
            out int RecsOut, int Options, string CommandText,
            ref object Params, ref object OwnerData)
        {

            if (CommandText == null) CommandText = "";
            
            if (Params is DBNull) Params = "";
            object[] tParams;

            if (Params is object[])
            {
                tParams = (object[])Params;
            }
            else
            {
                tParams = new object[1];
                tParams[0] = Params;
            }

            try
            {
                object resp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tParams, ref OwnerData);
                // Params is set to "" after the call, so values the service writes back through
                // tParams do not reach the COM caller.
                Params = "";

                return resp;
            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException)
            {
                // Here a communication error and a timeout both lead to a re-login and one repeat
                // of the read. The repeat is not guarded, so a second failure escapes as the raw
                // .NET exception.
                InicializaServer();
                object resp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tParams, ref OwnerData);
                Params = "";

                return resp;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object resp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tParams, ref OwnerData);
                Params = "";

                return resp;
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }

        }

        /// <summary>
        /// Data must be DBNull, which is sent as {""}, or an object array. The cast runs before the
        /// try block, so any other value raises InvalidCastException without the COMException
        /// conversion of the catch blocks below.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] tData;

            if (Data is DBNull)
            {
                tData = new object[1];
                tData[0] = "";
            }
            else
            {
                tData = (object[])Data;
            }
            try
            {
                return  com.AS_DataRequest(ProviderName, tData );
            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, tData);
            }
            catch (TimeoutException TimeEx)
            {
                // Unlike AS_ApplyUpdates and AS_GetRecords, a timeout here keeps the current
                // channel and does no re-login.
                throw new COMException(TimeEx.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }

        }

        /// <summary>
        /// Same pattern as AS_DataRequest: one retry after a re-login for communication errors, and
        /// no re-login for timeouts.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException TimeEx)
            {
                throw new COMException(TimeEx.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams( ProviderName, ref OwnerData);
            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException TimeEx)
            {
                throw new COMException(TimeEx.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest( ProviderName, Row,  RequestType, ref OwnerData);
            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException TimeEx)
            {
                throw new COMException(TimeEx.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }           

        /// <summary>
        /// Has no retry, and nothing here rebuilds the channel after a communication error. Params
        /// is sent unchanged, without the array wrapping done in AS_GetRecords.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute( ProviderName, CommandText,  ref Params, ref OwnerData);
            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new COMException(CommEx.Message);
            }
            catch (TimeoutException TimeEx)
            {
                throw new COMException(TimeEx.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }
        #endregion
        #region FUNCIONES

        
        /// <summary>
        /// The only method that reports communication errors and timeouts through its result
        /// instead of throwing. InicializaServer depends on that to turn a failed re-login into a
        /// COMException.
        /// </summary>
        public Int32 ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // A value that is not an object array raises InvalidCastException. The last catch
                // rethrows it as a COMException with only the message, without the type name.
                object[] lp_data_in = (object[])p_data_in;
                object[] lp_data_out;
                int i_res = com.ProgramLogin(lp_data_in, out lp_data_out, out p_txtError);
                p_data_out = lp_data_out;
                return i_res;
            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException CommEx)
            {
                // p_data_out receives the boxed integer 0 rather than an array, so callers have to
                // check for a result of 1 before reading it.
                p_data_out = 0;
                p_txtError = CommEx.Message;
                return 1;
                
            }
            catch (TimeoutException TimeEx)
            {
                p_data_out = 0;
                p_txtError = TimeEx.Message;
                return 1;
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as {""}. Any other value must be an object array, and since that
        /// cast is outside the try block, a wrong type escapes without COMException conversion.
        /// </summary>
        public Int32 Generic(object pDataIN, out object pDataOUT)
        {
            object[] lpDataIN;
            if (pDataIN is DBNull)
            {
              lpDataIN = new object[1];
              lpDataIN[0] = "";
            }
            else
            {
                lpDataIN = (object[])pDataIN;
            }
            try
            {

                object[] lpDataOUT;
                int i_res = com.Generic(lpDataIN, out lpDataOUT);
                pDataOUT = lpDataOUT;
                return i_res;
            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException CommEx)
            {
                // No retry here: a communication error is reported with the same inactivity text
                // as a timeout.
                throw new COMException(CommEx.GetType().FullName+ Message);
            }
            catch (TimeoutException TimeEx)
            {
                throw new COMException(TimeEx.GetType().FullName+ Message);
               
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }
            
        /// <summary>
        /// Forwards the call with no retry. Every exception becomes a COMException, and
        /// communication errors and timeouts carry the inactivity text after two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TimeEx)
            {
                throw new COMException(TimeEx.GetType().FullName + "  " + Message);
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
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TimeEx)
            {
                throw new COMException(TimeEx.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }


        /// <summary>
        /// The cast sits inside the try block, so a pArrPrograma that is not an array reaches the
        /// client as a COMException naming InvalidCastException. GenerarRMT and AsignaEmpresa
        /// handle their input the same way.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma,string pStParams, string pStTipUsua,
                                              string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] larrPrograma = (object[])pArrPrograma;
                object[] lpDataOUT;
                com.BuscarPathProgramaArreglo(larrPrograma, pStParams, pStTipUsua, pStCodUsua, out lpDataOUT);
                pDataOUT = lpDataOUT;
            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TimeEx)
            {
                throw new COMException(TimeEx.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] lpDataIN= (object[])pDataIN;

                return com.GenerarRMT(lpDataIN);
            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TimeEx)
            {
                throw new COMException(TimeEx.GetType().FullName + "  " + Message);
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
                object[] lpDataIN = (object[])pDataIN;
                com.AsignaEmpresa(lpDataIN);
            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TimeEx)
            {
                throw new COMException(TimeEx.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }
        /// <summary>
        /// Like AS_ApplyUpdates, a communication error leads to one retry after a fresh login. After
        /// a timeout the service may already have run the SQL, so it logs in again but does not run
        /// it a second time.
        /// </summary>
        public Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] lpDataIN= (object[])pDataIN;
                object[] lpDataOUT;
                
                int i_Res= com.EjecutarSQL(lpDataIN,out lpDataOUT,out pStError);
                pDataOUT = lpDataOUT;
                return i_Res;
            }
            catch (FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The input is cast again because lpDataIN from the try block is out of scope
                // here. This cast cannot fail, since a failed first cast lands in the catch-all
                // instead.
                object[] lpDataIN = (object[])pDataIN;
                object[] lpDataOUT;

                int i_Res = com.EjecutarSQL(lpDataIN, out lpDataOUT, out pStError);
                pDataOUT = lpDataOUT;
                return i_Res;
            }
            catch (TimeoutException TimeEx)
            {
                InicializaServer();
                // As in AS_ApplyUpdates, a failed re-login makes InicializaServer throw the login
                // error in place of this message.
                throw new COMException(TimeEx.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        #endregion

        private void OnChannelFaulted(object sender, EventArgs e)
        {
            
        }

        #region IDisposable Members

        public void Dispose()
        {
            
            if (com != null)
            {
                // A faulted channel is aborted because Close on it would throw. Any other state is
                // closed normally, and that can still throw if the service cannot be reached.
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
        #endregion
    }
}
