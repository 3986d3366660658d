/*
 * Exercises KAcMreno against the KAcMrenoWCF server that the Servidor fixture starts once for the
 * whole class, so every test here shares one server process, one port and one SQLite file. A table
 * name used by two tests would make the second CREATE TABLE fail. Each test opens its own proxies
 * through Conectar. It then checks the values the proxy hands back, including how DBNull and null
 * are converted, and how server faults, operation timeouts and a server restart reach the caller
 * as COMException.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KAcMrenoBD.Tests
{
    //--- Cada prueba llama a KAcMreno como lo hace el cliente COM, contra el servidor stand-in ---
    public class KAcMrenoTests : IClassFixture<Servidor>
    {
        private Servidor servidor;
        /// <summary>
        /// These are the targets for out and ref arguments, shared by every call in a test; each
        /// call overwrites them, so an assertion must read them before the next call.
        /// </summary>
        private Object datos;
        private String error;
        private Object owner;
        private int registros;

        public KAcMrenoTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        private KAcMreno Conectar()
        {
            KAcMreno proxy = new KAcMreno();
            proxy.Set_Appserver("localhost", servidor.Puerto);
            // The login result is not checked, so a wrong user or password shows up only later, as
            // the server's session fault on the first data call.
            proxy.ProgramLogin(new Object[] { "ana", "secreto" }, out datos, out error);
            return proxy;
        }

        // Cada prueba usa su propia tabla, con dos filas
        private String Tabla(KAcMreno proxy, String nombre)
        {
            // codigo is a PRIMARY KEY so that AS_ApplyUpdates can hit a UNIQUE error by inserting
            // codigo 1 a second time.
            proxy.EjecutarSQL(new Object[] { "CREATE TABLE " + nombre + " (codigo INTEGER PRIMARY KEY, nombre TEXT)" }, out datos, out error);
            proxy.EjecutarSQL(new Object[] { "INSERT INTO " + nombre + " VALUES (1, 'Ana'), (2, 'Luis')" }, out datos, out error);
            return nombre;
        }

        // Una tabla cuya insercion tarda unos segundos y un canal que espera solo uno: la llamada
        // vence cuando el servidor ya escribio. El canal es privado y se alcanza por reflexion.
        private String TablaLenta(KAcMreno proxy, String nombre)
        {
            proxy.EjecutarSQL(new Object[] { "CREATE TABLE " + nombre + " (codigo INTEGER, nombre TEXT)" }, out datos, out error);
            // The helper table holds the 700 values from 1 to 700; on every insert, the trigger
            // counts their triple cross join, 700 × 700 × 700 = 343,000,000 combinations.
            proxy.EjecutarSQL(new Object[] { "CREATE TABLE " + nombre + "_n AS WITH RECURSIVE n(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM n WHERE x < 700) SELECT x FROM n" }, out datos, out error);
            proxy.EjecutarSQL(new Object[] { "CREATE TRIGGER " + nombre + "_lento AFTER INSERT ON " + nombre + " BEGIN SELECT count(*) FROM " + nombre + "_n a, " + nombre + "_n b, " + nombre + "_n c; END" }, out datos, out error);
            // This depends on KAcMreno keeping its channel in a private instance field named com;
            // if that field is renamed, GetField returns null and this line throws
            // NullReferenceException.
            IContextChannel canal = (IContextChannel)typeof(KAcMreno).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy);
            // Only the channel of the proxy passed in gets the one-second limit, so another proxy
            // in the same test, such as the one Contar uses, can wait out the slow write.
            canal.OperationTimeout = TimeSpan.FromSeconds(1);
            return nombre;
        }

        // Espera a que el servidor termine de escribir y cuenta las filas. Mono pierde las sesiones
        // que se abren mientras corre una llamada cuyo cliente ya cerro la conexion.
        private Object Contar(KAcMreno proxy, String tabla)
        {
            // The statement updates every row, so RecordsAffected equals the row count; { 1 }
            // means the timed-out insert was committed exactly once.
            proxy.EjecutarSQL(new Object[] { "UPDATE " + tabla + " SET codigo = codigo" }, out datos, out error);
            return datos;
        }

        /// <summary>
        /// SQLite hands INTEGER columns back as Int64, hence 1L and 2L; these are the two rows that
        /// Tabla inserts.
        /// </summary>
        private static readonly Object[] Filas = { new Object[] { 1L, "Ana" }, new Object[] { 2L, "Luis" } };

        //----------------------------------------------------------------------
        #region Funciones de acceso a la base de datos a travez del servicio
        [Fact]
        public void ProgramLogin()
        {
            using KAcMreno proxy = new KAcMreno();
            proxy.Set_Appserver("localhost", servidor.Puerto);
            Assert.Equal(0, proxy.ProgramLogin(new Object[] { "ana", "secreto" }, out datos, out error));
            Assert.Equal(new Object[] { "ana" }, datos);
            // A failed login returns 1 and puts the server's message in error; it does not throw.
            Assert.Equal(1, proxy.ProgramLogin(new Object[] { "ana", "mala" }, out datos, out error));
            Assert.Equal("Usuario o clave errados", error);
        }

        [Fact]
        public void EjecutarSQL()
        {
            using KAcMreno proxy = Conectar();
            Assert.Equal(0, proxy.EjecutarSQL(new Object[] { "CREATE TABLE personas (codigo INTEGER, nombre TEXT)" }, out datos, out error));
            // The two extra values fill the two ? marks; for a statement without result columns,
            // the server sends RecordsAffected instead, here { 1 }.
            Assert.Equal(0, proxy.EjecutarSQL(new Object[] { "INSERT INTO personas VALUES (?, ?)", 7, "Eva" }, out datos, out error));
            Assert.Equal(new Object[] { 1 }, datos);
            proxy.EjecutarSQL(new Object[] { "SELECT * FROM personas" }, out datos, out error);
            Assert.Equal(new Object[] { new Object[] { 7L, "Eva" } }, datos);
            // In EjecutarSQL a SQL error comes back as result 1, with the message in error and an
            // empty datos, not as an exception as in the AS_ calls.
            Assert.Equal(1, proxy.EjecutarSQL(new Object[] { "SELEC 1" }, out datos, out error));
            Assert.Contains("syntax error", error);
            Assert.Empty((Object[])datos);

            using KAcMreno lento = Conectar();
            String tabla = TablaLenta(lento, "lenta_sql");
            // The insert outlasts the one-second limit; the test expects the proxy to report the
            // timeout as a COMException carrying this text.
            COMException vencida = Assert.Throws<COMException>(() => lento.EjecutarSQL(new Object[] { "INSERT INTO lenta_sql VALUES (1, 'Ana')" }, out datos, out error));
            Assert.Contains("El tiempo de inactividad ha sido superado", vencida.Message);
            // Contar runs on proxy, which connected before the slow call began, not on a session
            // opened after it.
            Assert.Equal(new Object[] { 1 }, Contar(proxy, tabla));
        }

        [Fact]
        public void Generic()
        {
            using KAcMreno proxy = Conectar();
            // The server echoes pDataIN and returns its length, so the values 1 and { "" } show
            // that the proxy sends DBNull as a one-element array holding an empty string.
            Assert.Equal(1, proxy.Generic(DBNull.Value, out datos));
            Assert.Equal(new Object[] { "" }, datos);
            Assert.Equal(2, proxy.Generic(new Object[] { "a", 5 }, out datos));
            Assert.Equal(new Object[] { "a", 5 }, datos);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            using KAcMreno proxy = Conectar();
            // The server runs on this machine, so its clock should fall within a minute of the
            // local one.
            Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ProgramasDelServidor()
        {
            using KAcMreno proxy = Conectar();
            proxy.ActualizarSalidas("NOM001");
            // Imprimio searches the server's standard output, where these calls print the session
            // user ahead of their arguments.
            Assert.True(servidor.Imprimio("ana ActualizarSalidas NOM001"));
            proxy.AsignaEmpresa(new Object[] { "EMP9", 3 });
            Assert.True(servidor.Imprimio("ana AsignaEmpresa EMP9 3"));
            Assert.Equal(2, proxy.GenerarRMT(new Object[] { "RMT", 4 }));
            proxy.BuscarPathProgramaArreglo(new Object[] { "NOM001", "NOM002" }, "", "U", "ana", out datos);
            // The server builds these paths from its working directory, which Servidor sets to the
            // folder of the database file.
            String carpeta = Path.GetDirectoryName(servidor.Base);
            Assert.Equal(new Object[] { Path.Combine(carpeta, "NOM001.exe"), Path.Combine(carpeta, "NOM002.exe") }, datos);
        }
        #endregion Funciones de acceso a la base de datos a travez del servicio
        //----------------------------------------------------------------------

        //----------------------------------------------------------------------
        #region IAppServer
        [Fact]
        public void AS_GetRecords()
        {
            using KAcMreno proxy = Conectar();
            String tabla = Tabla(proxy, "registros");
            Object parametros = DBNull.Value;
            // The test expects a null CommandText to read the whole table, as an empty one does,
            // and a DBNull Params to come back as an empty string.
            Assert.Equal(Filas, proxy.AS_GetRecords(tabla, -1, out registros, 0, null, ref parametros, ref owner));
            Assert.Equal(2, registros);
            Assert.Equal("", parametros);
            parametros = new Object[] { "Luis" };
            // Count 1 caps the reader at one row, and the ? in the query takes Luis from Params.
            Assert.Equal(new[] { Filas[1] }, proxy.AS_GetRecords(tabla, 1, out registros, 0, "SELECT * FROM registros WHERE nombre = ?", ref parametros, ref owner));
            Assert.Equal(1, registros);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_ApplyUpdates()
        {
            using KAcMreno proxy = Conectar();
            String tabla = Tabla(proxy, "cambios");
            Object delta = new Object[] { new Object[] { 3, "Eva" }, new Object[] { 4, "Juan" } };
            int errores;
            // A batch with no errors gives DBNull.Value here, while AS_RowRequest with no match
            // gives null.
            Assert.Equal(DBNull.Value, proxy.AS_ApplyUpdates(tabla, delta, -1, out errores, ref owner));
            Assert.Equal(0, errores);
            // Row 1 already exists, so its insert fails on the primary key and is counted, while
            // row 5 is still inserted; MaxErrors -1 sets no limit.
            delta = new Object[] { new Object[] { 1, "Repetida" }, new Object[] { 5, "Rosa" } };
            Object mensajes = proxy.AS_ApplyUpdates(tabla, delta, -1, out errores, ref owner);
            Assert.Equal(1, errores);
            Assert.Contains("UNIQUE", (String)Assert.Single((Object[])mensajes));
            Object parametros = DBNull.Value;
            // The 2 rows from Tabla, 2 from the first batch and 1 from the second make 5.
            Assert.Equal(5, ((Object[])proxy.AS_GetRecords(tabla, -1, out registros, 0, "", ref parametros, ref owner)).Length);

            using KAcMreno lento = Conectar();
            String lenta = TablaLenta(lento, "lenta_delta");
            COMException vencida = Assert.Throws<COMException>(() => lento.AS_ApplyUpdates(lenta, new Object[] { new Object[] { 1, "Ana" } }, -1, out errores, ref owner));
            Assert.Contains("El tiempo de inactividad ha sido superado", vencida.Message);
            Assert.Equal(new Object[] { 1 }, Contar(proxy, lenta));
        }

        [Fact]
        public void AS_GetProviderNames_AS_GetParams_AS_RowRequest()
        {
            using KAcMreno proxy = Conectar();
            String tabla = Tabla(proxy, "proveedor");
            // Provider names arrive as one comma-separated string listing every table in the
            // database.
            Assert.Contains(tabla, ((String)proxy.AS_GetProviderNames()).Split(','));
            Assert.Equal(new Object[] { "codigo", "nombre" }, proxy.AS_GetParams(tabla, ref owner));
            // The lookup uses the first column, codigo, so 2 finds Luis and 9 matches nothing.
            Assert.Equal(Filas[1], proxy.AS_RowRequest(tabla, 2, 0, ref owner));
            Assert.Null(proxy.AS_RowRequest(tabla, 9, 0, ref owner));
        }

        [Fact]
        public void AS_DataRequest()
        {
            using KAcMreno proxy = Conectar();
            // As with Generic, DBNull reaches the server as { "" }, and the array is echoed back.
            Assert.Equal(new Object[] { "" }, proxy.AS_DataRequest("x", DBNull.Value));
            Assert.Equal(new Object[] { "a", 1 }, proxy.AS_DataRequest("x", new Object[] { "a", 1 }));
        }

        [Fact]
        public void AS_Execute()
        {
            using KAcMreno proxy = Conectar();
            String tabla = Tabla(proxy, "ejecutar");
            Object parametros = new Object[] { "Ana B", 1 };
            // Params fill the ? marks in order: first the new name, then the codigo.
            proxy.AS_Execute(tabla, "UPDATE ejecutar SET nombre = ? WHERE codigo = ?", ref parametros, ref owner);
            Assert.Equal(new Object[] { 1L, "Ana B" }, proxy.AS_RowRequest(tabla, 1, 0, ref owner));
            // A database error in an AS_ call comes back as a fault, and the test expects the
            // proxy to raise it as a COMException carrying SQLite's message.
            COMException falla = Assert.Throws<COMException>(() => proxy.AS_Execute(tabla, "UPDATE nada SET x = 1", ref parametros, ref owner));
            Assert.Contains("no such table", falla.Message);
        }
        #endregion IAppServer
        //----------------------------------------------------------------------

        //----------------------------------------------------------------------
        #region Reconexion y fallas
        [Fact]
        public void ReconectaYVuelveAIngresar()
        {
            using KAcMreno sql = Conectar();
            // The table is written before the restart; the new process opens the same database
            // file, so its rows survive.
            String tabla = Tabla(sql, "reconexion");
            using KAcMreno registrosProxy = Conectar();
            // Su canal queda roto y no se cierra
            KAcMreno ejecutar = Conectar();
            // Detener kills the process and Iniciar starts a new one on the same port; the new
            // process holds no session, so any call that succeeds afterwards needs a fresh
            // ProgramLogin.
            servidor.Detener();
            servidor.Iniciar();

            // The test expects the proxy to reconnect and log in again by itself, so the first
            // call after the restart already returns the rows.
            sql.EjecutarSQL(new Object[] { "SELECT * FROM reconexion" }, out datos, out error);
            Assert.Equal(Filas, datos);
            Object parametros = DBNull.Value;
            Assert.Equal(Filas, registrosProxy.AS_GetRecords(tabla, -1, out registros, 0, "", ref parametros, ref owner));
            parametros = new Object[0];
            // Unlike the two calls above, this one is expected to fail on this proxy rather than
            // reconnect.
            Assert.Throws<COMException>(() => ejecutar.AS_Execute(tabla, "DELETE FROM reconexion", ref parametros, ref owner));
        }

        [Fact]
        public void Fallas()
        {
            using KAcMreno proxy = new KAcMreno();
            // With no server set, the call is expected to fail as a COMException rather than as
            // another exception type.
            Assert.Throws<COMException>(() => proxy.EjecutarSQL(new Object[] { "SELECT 1" }, out datos, out error));
            proxy.Set_Appserver("localhost", servidor.Puerto);
            COMException falla = Assert.Throws<COMException>(() => proxy.EjecutarSQL(new Object[] { "SELECT 1" }, out datos, out error));
            // The server's session check raises this message, and the proxy passes it through
            // unchanged.
            Assert.Equal("La sesion no ha ingresado: ejecute ProgramLogin", falla.Message);
            // The using declaration disposes proxy again when the test ends, so Dispose has to
            // tolerate a second call.
            proxy.Dispose();
            Assert.Throws<COMException>(() => proxy.Generic(DBNull.Value, out datos));
        }
        #endregion Reconexion y fallas
        //----------------------------------------------------------------------
    }
}
