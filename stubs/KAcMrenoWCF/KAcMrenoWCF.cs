// Stand-in del servidor de aplicaciones de KAcMreno, que aquí no se puede tener: sirve IKAcMrenoWCF
// por net.tcp bajo Mono y guarda los datos en una base SQLite.
// Uso: mono KAcMrenoWCF.exe <puerto> <archivo de base> <usuario> <clave>
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using Mono.Data.Sqlite;
using KAcMrenoBD.ServiceReference;

namespace KAcMrenoWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KAcMrenoWCF : IKAcMrenoWCF
    {
        private static String g_base;
        private static String g_usuario;
        private static String g_clave;
        // Usuario de la sesión; null mientras no haya hecho ProgramLogin
        private String usuario;

        //----------------------------------------------------------------------
        #region Main
        public static void Main(String[] args)
        {
            g_base = args[1];
            g_usuario = args[2];
            g_clave = args[3];
            ServiceHost host = new ServiceHost(typeof(KAcMrenoWCF));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKAcMrenoWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + args[0] + "/IKAcMrenoWCF");
            foreach (OperationDescription operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorConTipos(operacion));
            }
            host.Description.Behaviors.Add(new ErroresComoFault());
            host.Open();
            Console.WriteLine("KAcMrenoWCF escuchando en " + endpoint.Address);
            Thread.Sleep(Timeout.Infinite);
        }
        #endregion Main
        //----------------------------------------------------------------------

        //----------------------------------------------------------------------
        #region Sesion y base de datos
        private void Sesion()
        {
            if (usuario == null)
                throw new FaultException("La sesion no ha ingresado: ejecute ProgramLogin");
        }

        private SqliteConnection Conexion()
        {
            Sesion();
            SqliteConnection conexion = new SqliteConnection("Data Source=" + g_base);
            conexion.Open();
            return conexion;
        }

        private static String Tabla(String nombre)
        {
            return "\"" + nombre.Replace("\"", "\"\"") + "\"";
        }

        // Los valores van en orden a los ? del texto; los que sobran se ignoran
        private static SqliteCommand Comando(SqliteConnection conexion, String sql, Object[] valores, int desde)
        {
            SqliteCommand comando = new SqliteCommand(sql, conexion);
            int marcas = sql.Split('?').Length - 1;
            for (int i = desde; valores != null && i < valores.Length && i - desde < marcas; i++)
                comando.Parameters.Add(new SqliteParameter { Value = valores[i] ?? DBNull.Value });
            return comando;
        }

        // Cada fila es un Object[]; DBNull no se puede serializar y sale como null
        private static Object[] Filas(IDataReader lector, int maximo)
        {
            List<Object> filas = new List<Object>();
            while ((maximo == -1 || filas.Count < maximo) && lector.Read())
            {
                Object[] fila = new Object[lector.FieldCount];
                lector.GetValues(fila);
                for (int i = 0; i < fila.Length; i++)
                    if (fila[i] is DBNull)
                        fila[i] = null;
                filas.Add(fila);
            }
            return filas.ToArray();
        }

        private static Object[] Columnas(SqliteConnection conexion, String tabla)
        {
            using (IDataReader lector = Comando(conexion, "SELECT * FROM " + Tabla(tabla) + " LIMIT 0", null, 0).ExecuteReader())
            {
                Object[] columnas = new Object[lector.FieldCount];
                for (int i = 0; i < columnas.Length; i++)
                    columnas[i] = lector.GetName(i);
                return columnas;
            }
        }

        // Un error de la base en las operaciones AS_ llega al cliente como FaultException
        private T Base<T>(Func<SqliteConnection, T> trabajo)
        {
            using (SqliteConnection conexion = Conexion())
            {
                try
                {
                    return trabajo(conexion);
                }
                catch (SqliteException error)
                {
                    throw new FaultException(error.Message);
                }
            }
        }
        #endregion Sesion y base de datos
        //----------------------------------------------------------------------

        //----------------------------------------------------------------------
        #region IAppServer
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // Each element of Delta is taken as one whole row and is only inserted; in MIDAS,
            // AS_ApplyUpdates reads a delta data packet whose records can also be modifications
            // and deletions.
            List<Object> errores = new List<Object>();
            Base(conexion =>
            {
                foreach (Object[] fila in (Object[])Delta)
                {
                    if (MaxErrors != -1 && errores.Count > MaxErrors)
                        break;
                    String marcas = String.Join(", ", Array.ConvertAll(fila, valor => "?"));
                    try
                    {
                        Comando(conexion, "INSERT INTO " + Tabla(ProviderName) + " VALUES (" + marcas + ")", fila, 0).ExecuteNonQuery();
                    }
                    catch (SqliteException error)
                    {
                        errores.Add(error.Message);
                    }
                }
                return 0;
            });
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            // Options is ignored here and the rows come back as an array of Object[]; in MIDAS,
            // AS_GetRecords returns a data packet, and Options can ask for metadata to be included
            // in it.
            Object[] valores = Params;
            Object[] filas = Base(conexion =>
            {
                String sql = CommandText == "" ? "SELECT * FROM " + Tabla(ProviderName) : CommandText;
                using (IDataReader lector = Comando(conexion, sql, valores, 0).ExecuteReader())
                    return Filas(lector, Count);
            });
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            // The table names come back joined into one comma-separated string; in MIDAS,
            // AS_GetProviderNames returns a variant array with one provider name per element.
            return Base(conexion =>
            {
                using (IDataReader lector = Comando(conexion, "SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null, 0).ExecuteReader())
                    return String.Join(",", Array.ConvertAll(Filas(lector, -1), fila => ((Object[])fila)[0]));
            });
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Base(conexion => Columnas(conexion, ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Base(conexion =>
            {
                String sql = "SELECT * FROM " + Tabla(ProviderName) + " WHERE " + Tabla((String)Columnas(conexion, ProviderName)[0]) + " = ?";
                using (IDataReader lector = Comando(conexion, sql, new Object[] { Row }, 0).ExecuteReader())
                {
                    Object[] filas = Filas(lector, 1);
                    return filas.Length == 0 ? null : filas[0];
                }
            });
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Object[] valores = Params as Object[];
            Base(conexion => Comando(conexion, CommandText, valores, 0).ExecuteNonQuery());
        }
        #endregion IAppServer
        //----------------------------------------------------------------------

        //----------------------------------------------------------------------
        #region Funciones del servidor de aplicaciones
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (g_usuario.Equals(pDataIN[0]) && g_clave.Equals(pDataIN[1]))
            {
                usuario = g_usuario;
                pDataOUT = new Object[] { usuario };
                pStError = "";
                return 0;
            }
            pDataOUT = new Object[0];
            pStError = "Usuario o clave errados";
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Console.WriteLine(usuario + " ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = Array.ConvertAll(pArrPrograma, programa => (Object)Path.Combine(Directory.GetCurrentDirectory(), programa + ".exe"));
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            Console.WriteLine(usuario + " GenerarRMT " + String.Join(" ", pDataIN));
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            Console.WriteLine(usuario + " AsignaEmpresa " + String.Join(" ", pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            using (SqliteConnection conexion = Conexion())
            {
                pStError = "";
                try
                {
                    using (IDataReader lector = Comando(conexion, (String)pDataIN[0], pDataIN, 1).ExecuteReader())
                        pDataOUT = lector.FieldCount > 0 ? Filas(lector, -1) : new Object[] { lector.RecordsAffected };
                    return 0;
                }
                catch (SqliteException error)
                {
                    pDataOUT = new Object[0];
                    pStError = error.Message;
                    return 1;
                }
            }
        }
        #endregion Funciones del servidor de aplicaciones
        //----------------------------------------------------------------------
    }

    //--- Mono solo da al serializador los [ServiceKnownType] de las operaciones asincronas ---
    public class SerializadorConTipos : DataContractSerializerOperationBehavior
    {
        private OperationDescription operacion;

        public SerializadorConTipos(OperationDescription operacion) : base(operacion)
        {
            this.operacion = operacion;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, String name, String ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, operacion.KnownTypes);
        }
    }

    //--- Mono envia la FaultException sin RelatesTo y el cliente nunca recibe la respuesta ---
    public class ErroresComoFault : IServiceBehavior, IErrorHandler
    {
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher despachador in serviceHostBase.ChannelDispatchers)
                despachador.ErrorHandlers.Add(this);
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public bool HandleError(Exception error)
        {
            return error is FaultException;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (!(error is FaultException))
                return;
            MessageFault mensaje = MessageFault.CreateFault(new FaultCode("Sender", "http://www.w3.org/2003/05/soap-envelope"), new FaultReason(error.Message));
            fault = Message.CreateMessage(version, mensaje, "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }
}
