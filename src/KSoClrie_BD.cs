/*
 * Exposes a remote data service to COM clients by forwarding each call over a WCF session channel
 * held in one shared field. Set_Appserver must run first: it stores the endpoint name and address
 * and builds the channel, and every other method uses that channel. ProgramLogin keeps its input,
 * so InicializaServer can rebuild the channel and replay the login later. Each method turns COM
 * variants into object arrays, calls the matching service operation, and rethrows failures as
 * COMException. Some methods also rebuild the channel after a communication or timeout failure and
 * retry the call once. Dispose closes the channel, or aborts it if it is faulted.
 */
using System;

using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KSoClrieBD.ServiceReference;

namespace KSoClrieBD
{
    #region INTERFAZ COM

    /// <summary>
    /// Interface para exponer comportamientos para COM
    /// </summary>
    [Guid("ABB79164-3019-4C84-8C9B-196761293761")]
    [ComVisible(true)]
    public interface IKSoClrie
    {
        /// <summary>
        /// Must be called before any other member, because every other member calls the channel it
        /// creates.
        /// </summary>
        void Set_Appserver(String endpointName, String address);
        /// <summary>
        /// InicializaServer treats a return value of 1 as a failed login and uses p_txtError as the
        /// exception message.
        /// </summary>
        Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);

        Int32 Generic(Object pDataIN, out Object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(String pStCodProg);

        void BuscarPathProgramaArreglo(Object pArrPrograma,
                                        String pStParams,
                                        String pStTipUsua,
                                        String pStCodUsua,
                                        out Object pDataOUT);

        Int32 GenerarRMT(Object pDataIN);



        void AsignaEmpresa(Object pDataIN);

        Int32 EjecutarSQL(Object pDataIN,
                            out Object pDataOUT,
                            out String pStError);
    }

    #endregion

    #region CLASE COM

    /// <summary>
    /// AutoDual exposes the class interface to late-bound and early-bound COM callers under the
    /// ProgId below. The AS_ methods implement Midas.IAppServer; the other public methods implement
    /// IKSoClrie.
    /// </summary>
    [Guid("AC06AF2D-156B-40E8-96DF-6344237709E5")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KSoClrieBD.KSoClrie")]
    [ComVisible(true)]
    public class KSoClrie : IKSoClrie, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended after the exception type name when a call fails with a communication or timeout
        /// error and is not retried.
        /// </summary>
        String MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region SERVICIO NATIVO KACTUS

        /// <summary>
        /// This is the WCF channel proxy. Every Set_Appserver call aborts the previous one and
        /// replaces it, and Dispose closes the current one.
        /// </summary>
        ServiceReference.IKSoClrieWCF com;

        /// <summary>
        /// Set by ProgramLogin before it calls the service, so InicializaServer can replay the same
        /// login data on a new channel.
        /// </summary>
        Object g_data_in;
        /// <summary>
        /// The two fields below only receive the outputs of a replayed login; only g_Txterror is
        /// read, as the exception message when the replay returns 1.
        /// </summary>
        object g_data_out;
        String g_Txterror;

        /// <summary>
        /// Kept together with g_address so InicializaServer can rebuild the channel without the
        /// caller passing them again.
        /// </summary>
        String g_endpointName;
        String g_address;

        /// <summary>
        /// Rebuilds the channel from the stored endpoint and address, then logs in again with the
        /// stored login data. Only a return of 1 counts as failure. ProgramLogin returns 0 with an
        /// error text on communication or timeout failures, so those cases pass through here, and
        /// the caller's retry then uses the new channel.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver stores the same endpoint and address again, so the stored values stay
            // the same.
            Set_Appserver(g_endpointName, g_address);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Inicializa servicio WCF especificando sus parametros de configuración
        /// </summary>
        /// <param name="endpointName">Nombre del endpoint cliente en la configuración</param>
        /// <param name="address">Dirección del servicio</param>
        public void Set_Appserver(String endpointName, String address)
        {
            // Stored before the channel is built, so a later InicializaServer uses the most recent
            // values even if building the channel throws.
            g_endpointName = endpointName;
            g_address = address;

            // The previous channel is often already faulted, so it is aborted rather than closed.
            if (com != null)
                ((IClientChannel)com).Abort();
            // Only the wrapper's Channel is kept; the wrapper object itself is not stored.
            com = new ServiceWrapper<IKSoClrieWCF>(endpointName, address).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region Metodos Microsoft Remote Data Service

        /// <summary>
        /// Turns a null service result into DBNull.Value, so the COM caller receives a Null variant
        /// rather than an empty reference. It retries once after both communication and timeout
        /// failures.
        /// </summary>
        public Object AS_ApplyUpdates(String ProviderName,
                                      Object Delta,
                                      int MaxErrors,
                                      out int ErrorCount,
                                      ref object OwnerData)
        {
            try
            {
                // FaultException derives from CommunicationException, so its catch must stay
                // first; otherwise a service-side fault would trigger a reconnect and a repeat of
                // the update.
                var result = com.AS_ApplyUpdates(ProviderName,
                                                            Delta,
                                                            MaxErrors,
                                                            out ErrorCount,
                                                            ref OwnerData);

                if (result == null) { return DBNull.Value; }
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // An exception thrown by InicializaServer or by the retried call is not caught by
                // the later catch clauses. It leaves the method with its own type, such as a raw
                // CommunicationException or the login COMException.
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName,
                                                            Delta,
                                                            MaxErrors,
                                                            out ErrorCount,
                                                            ref OwnerData);

                if (result == null) { return DBNull.Value; }
                return result;
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName,
                                                            Delta,
                                                            MaxErrors,
                                                            out ErrorCount,
                                                            ref OwnerData);

                if (result == null) { return DBNull.Value; }
                return result;
            }
            catch (Exception e)
            {
                // The type name and message are joined with no separator, for example the
                // InvalidCastException type name followed directly by its message.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments before the call. A null CommandText becomes "". A DBNull
        /// Params becomes "" and is then wrapped, giving a one-element array holding "". A scalar
        /// such as 5 becomes a one-element array holding 5. An object array is passed through
        /// unchanged.
        /// </summary>
        public Object AS_GetRecords(String ProviderName,
                                  int Count,
                                  out int RecsOut,
                                  int Options,
                                  String CommandText,
                                  ref object Params,
                                  ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";

            // The service contract takes Params as a ref object array, so a separate local is
            // needed for the ref argument.
            Object[] PARAMETROS;
            if (Params is Object[])
                PARAMETROS = (Object[])Params;
            else
            {
                PARAMETROS = new Object[1];
                PARAMETROS[0] = Params;
            }

            try
            {
                object result = com.AS_GetRecords(ProviderName,
                                                  Count,
                                                  out RecsOut,
                                                  Options,
                                                  CommandText,
                                                  ref PARAMETROS,
                                                  ref OwnerData);
                // The caller's Params is set to "" after every successful call. Values the service
                // writes back into the array therefore never reach the COM caller; only RecsOut,
                // OwnerData and the result do.
                Params = "";
                // Unlike AS_ApplyUpdates, a null result is returned as is and is not turned into
                // DBNull.Value.
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                // The retry reuses the same array, including anything the failed call may already
                // have written into it.
                object result = com.AS_GetRecords(ProviderName,
                                                  Count,
                                                  out RecsOut,
                                                  Options,
                                                  CommandText,
                                                  ref PARAMETROS,
                                                  ref OwnerData);
                Params = "";
                return result;
            }

            catch (System.TimeoutException ex)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName,
                                                  Count,
                                                  out RecsOut,
                                                  Options,
                                                  CommandText,
                                                  ref PARAMETROS,
                                                  ref OwnerData);
                Params = "";
                return result;
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// DATA is declared outside the try block so the retry after a communication failure can
        /// reuse the converted array. DBNull becomes a one-element array holding "". Any other
        /// value that is not an object array fails the cast, and the general catch rethrows that
        /// failure as a COMException.
        /// </summary>
        public Object AS_DataRequest(String ProviderName, Object Data)
        {
            Object[] DATA = null;
            try
            {
                if (!(Data is DBNull))
                    DATA = (Object[])Data;
                else
                {
                    DATA = new Object[1];
                    DATA[0] = "";
                }
                return com.AS_DataRequest(ProviderName, DATA);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, DATA);
            }

            catch (System.TimeoutException ex)
            {
                // Timeouts are not retried here. For example, the result is the TimeoutException
                // type name followed directly by the inactivity message.
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Only a communication failure leads to a reconnect and one retry; a timeout is reported
        /// with the inactivity message.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_GetParams(String ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by reference, so whatever the service returns in it replaces
                // the caller's value.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }

            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_RowRequest(String ProviderName,
                                          Object Row,
                                          int RequestType,
                                          ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName,
                                                    Row,
                                                    RequestType,
                                                    ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName,
                                                    Row,
                                                    RequestType,
                                                    ref OwnerData);
            }

            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// This is the only AS_ method that does not reconnect on a communication failure. It
        /// rethrows the failure with just its message, so a command is never run twice.
        /// </summary>
        public void AS_Execute(String ProviderName,
                                           String CommandText,
                                           ref object Params,
                                           ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName,
                                          CommandText,
                                          ref Params,
                                          ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        #endregion
        
        #region Metodos Nativos
        /// <summary>
        /// Returns the service result as is. Communication and timeout failures do not throw: they
        /// return 0, set p_data_out to a boxed 0 rather than an array, and put the exception
        /// message in p_txtError.
        /// </summary>
        public Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError)
        {            
            try
            {
                // Saved before the cast, so even input that is not an array, or a login the
                // service rejects, replaces the data that later reconnects replay.
                g_data_in = p_data_in;
                // Input that is not an array makes this cast throw; the general catch rethrows it
                // with the message only, without the type name.
                object[] datain = (Object[])p_data_in;
                object[] dataout;

                int iResult = com.ProgramLogin(datain, out dataout, out p_txtError);
                p_data_out = dataout;
                
                return iResult;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            
            catch (System.ServiceModel.CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            } 
            
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }

            catch (Exception e)
            {
                // Unlike the other methods, the exception type name is left out of this message.
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// DBNull input becomes a one-element array holding "". The cast happens before the try
        /// block, so input of another type that is not an array throws InvalidCastException
        /// directly and is not wrapped in COMException.
        /// </summary>
        public Int32 Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] datain;
            if (pDataIN is DBNull)
            {
                datain = new Object[1];
                datain[0] = "";
            }
            else
                datain = (Object[])pDataIN;

            try
            {
                object[] dataout;

                Int32 iRes = com.Generic(datain, out dataout);
                pDataOUT = dataout;
                return iRes;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                // Native methods from here on do not reconnect after communication or timeout
                // failures, except EjecutarSQL.
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }

            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// From here on, the messages put two spaces between the exception type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }

            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }

            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma,
                                              String pStParams,
                                              String pStTipUsua,
                                              String pStCodUsua,
                                              out Object pDataOUT)
        {
            try
            {
                // The cast is inside the try block here, so input that is not an array is reported
                // as a COMException carrying the InvalidCastException type name.
                Object[] arrPrograma = (Object[])pArrPrograma;
                Object[] dataOut;

                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                // pDataOUT receives the array the service returned, typed as object for the COM
                // caller.
                pDataOUT = dataOut;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }

            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public Int32 GenerarRMT(Object pDataIN)
        {
            try
            {
                // The cast is done inline, so input that is not an array is reported through the
                // general catch, with the type name.
                return com.GenerarRMT((Object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }

            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((Object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }

            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Retries once after both communication and timeout failures, like AS_ApplyUpdates. It
        /// repeats the cast inside each catch block, because the try block's locals are out of
        /// scope there.
        /// </summary>
        public Int32 EjecutarSQL(Object pDataIN,
                                 out Object pDataOUT,
                                 out String pStError)
        {
            try
            {
                Object[] datain = (Object[])pDataIN;
                Object[] dataout;

                Int32 iRes = com.EjecutarSQL(datain, out dataout, out pStError);
                pDataOUT = dataout;

                return iRes;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                // Any exception from the reconnect or from the repeated call escapes unwrapped,
                // because catch clauses do not cover exceptions thrown inside a sibling catch.
                InicializaServer();
                Object[] datain = (Object[])pDataIN;
                Object[] dataout;

                Int32 iRes = com.EjecutarSQL(datain, out dataout, out pStError);
                pDataOUT = dataout;

                return iRes;
            }

            catch (System.TimeoutException ex)
            {
                InicializaServer();
                Object[] datain = (Object[])pDataIN;
                Object[] dataout;

                Int32 iRes = com.EjecutarSQL(datain, out dataout, out pStError);
                pDataOUT = dataout;

                return iRes;
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion
        #endregion

        #region SERVICIO NATIVO KACTUS

        /// <summary>
        /// Desecha la instancia del servicio
        /// </summary>
        public void Dispose()
        {
            // A faulted WCF channel throws if closed, so it is aborted instead. The field is not
            // cleared, so the object still holds the closed or aborted channel afterwards.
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

    #endregion
}
