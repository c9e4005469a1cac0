/*
 * Runs KSoSalud end to end against the stub KSoSaludWCF service, hosted in the same process over
 * net.tcp on a free local port. xUnit builds a new instance of the class for each test, so the
 * constructor gives every test its own host and client, and Dispose releases both. The stub keeps
 * one static in-memory SQLite connection, so tables survive host restarts and stay for the rest of
 * the run. That is why each test creates a table with its own name. ReiniciarServidor closes the
 * host and reopens it on the same port, so the client's next call reaches a new host that holds no
 * session for it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Xunit;

namespace KSoSaludBD.Tests
{
    /// <summary>
    /// Cada prueba usa KSoSalud como el host COM, contra el back end de reemplazo en un puerto local
    /// </summary>
    public class KSoSaludTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor, so the port is already chosen when the
        /// constructor calls AbrirServidor.
        /// </summary>
        private readonly int g_puerto = PuertoLibre();
        private System.ServiceModel.ServiceHost g_host;
        private readonly KSoSalud g_kSoSalud = new KSoSalud();

        public KSoSaludTests()
        {
            g_host = KSoSaludWCF.KSoSaludWCF.AbrirServidor(g_puerto);
            g_kSoSalud.Set_Appserver("localhost:" + g_puerto, "KSoSaludWCF");
        }

        public void Dispose()
        {
            g_kSoSalud.Dispose();
            g_host.Close();
        }

        private static int PuertoLibre()
        {
            // Port 0 lets the system pick a free port. The listener is stopped right away so the
            // stub host can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int puerto = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return puerto;
        }

        private void ReiniciarServidor()
        {
            g_host.Close();
            g_host = KSoSaludWCF.KSoSaludWCF.AbrirServidor(g_puerto);
        }

        private static void IniciarSesion(KSoSalud pKSoSalud)
        {
            object datos;
            string error;
            Assert.Equal(0, pKSoSalud.ProgramLogin(new object[] { "ana", "secreto" }, out datos, out error));
        }

        private object[] Ejecutar(string pSentencia)
        {
            object filas;
            string error;
            Assert.Equal(0, g_kSoSalud.EjecutarSQL(new object[] { pSentencia }, out filas, out error));
            return (object[])filas;
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuarioOElError()
        {
            object datos;
            string error;
            Assert.Equal(0, g_kSoSalud.ProgramLogin(new object[] { "ana", "secreto" }, out datos, out error));
            Assert.Equal("ana", ((object[])datos)[0]);
            Assert.Equal(1, g_kSoSalud.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
            Assert.Contains("no válidos", error);
            // After the restart, the test expects a login over the lost connection to report
            // failure with 1 rather than throw.
            ReiniciarServidor();
            Assert.Equal(1, g_kSoSalud.ProgramLogin(new object[] { "ana", "secreto" }, out datos, out error));
        }

        [Fact]
        public void EjecutarSQL_DevuelveLasFilasOElErrorDeSQLite()
        {
            IniciarSesion(g_kSoSalud);
            // A statement that returns no rows gives an empty array. The stub joins each row's
            // fields with '|', so the select yields "1|Ana" and "2|Luis".
            Assert.Empty(Ejecutar("CREATE TABLE medicos (id INTEGER, nombre TEXT)"));
            Ejecutar("INSERT INTO medicos VALUES (1, 'Ana'), (2, 'Luis')");
            Assert.Equal(new object[] { "1|Ana", "2|Luis" }, Ejecutar("SELECT * FROM medicos"));

            object filas;
            string error;
            Assert.Equal(1, g_kSoSalud.EjecutarSQL(new object[] { "SELECT * FROM nada" }, out filas, out error));
            Assert.Contains("no such table", error);
        }

        [Fact]
        public void IAppServer_AplicaYLeeLosRegistrosDelProveedor()
        {
            IniciarSesion(g_kSoSalud);
            Midas.IAppServer appServer = g_kSoSalud;
            object parametros = null;
            object ownerData = null;
            int errores;
            int registros;

            appServer.AS_Execute("", "CREATE TABLE citas (id INTEGER, hora TEXT)", ref parametros, ref ownerData);
            // The stub answers null when no row fails, but the test expects DBNull.Value from
            // KSoSalud.
            Assert.Equal(DBNull.Value,
                appServer.AS_ApplyUpdates("citas", "1|08:00\n2|09:00\n3|10:00", -1, out errores, ref ownerData));
            Assert.Equal(0, errores);
            // A Count of 2 stops after the first two of the three inserted rows. The tests expect
            // both null and "" as CommandText to read the whole table.
            Assert.Equal("1|08:00\n2|09:00",
                appServer.AS_GetRecords("citas", 2, out registros, 0, null, ref parametros, ref ownerData));
            Assert.Equal(2, registros);
            appServer.AS_GetRecords("citas", -1, out registros, 0, "", ref parametros, ref ownerData);
            Assert.Equal(3, registros);
            Assert.Contains("citas", appServer.AS_GetProviderNames().ToString().Split('\n'));
            // The stub returns the provider's column names joined with '|'.
            Assert.Equal("id|hora", appServer.AS_GetParams("citas", ref ownerData));
            Assert.Equal("a|b", appServer.AS_DataRequest("citas", new object[] { "a", "b" }));
            Assert.Equal("fila", appServer.AS_RowRequest("citas", "fila", 0, ref ownerData));
        }

        [Fact]
        public void LlamadasKactus_RespondenDesdeSuEntrada()
        {
            IniciarSesion(g_kSoSalud);
            object salida;

            // The stub returns the clock of the same machine, so a window of one minute either
            // side is enough.
            Assert.InRange(g_kSoSalud.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            // The stub's Generic echoes its input and returns its length, here 2.
            Assert.Equal(2, g_kSoSalud.Generic(new object[] { "a", 1 }, out salida));
            Assert.Equal(new object[] { "a", 1 }, salida);
            // The stub joins the base directory with the program name plus ".exe", then adds a
            // space and the parameters, which gives a path ending in "KHIS.exe -x".
            g_kSoSalud.BuscarPathProgramaArreglo(new object[] { "KHIS" }, "-x", "A", "ana", out salida);
            Assert.EndsWith("KHIS.exe -x", (string)((object[])salida)[0]);
            Assert.Equal(3, g_kSoSalud.GenerarRMT(new object[] { 1, 2, 3 }));
            // These two calls only need to complete without an exception.
            g_kSoSalud.AsignaEmpresa(new object[] { "EMP1" });
            g_kSoSalud.ActualizarSalidas("KHIS");
        }

        [Fact]
        public void ErroresDelServidor_LleganComoCOMException()
        {
            object salida;
            object parametros = null;
            object ownerData = null;

            // No login has been made yet, so the stub raises a FaultException, which the test
            // expects to surface as a COMException.
            Assert.Contains("Sesión no iniciada",
                Assert.Throws<COMException>(() => g_kSoSalud.Generic(new object[] { "a" }, out salida)).Message);
            IniciarSesion(g_kSoSalud);
            // The misspelt CREAT makes SQLite raise a syntax error, which the stub rethrows as a
            // FaultException.
            Assert.Contains("syntax error", Assert.Throws<COMException>(() =>
                g_kSoSalud.AS_Execute("", "CREAT TABLE x (id)", ref parametros, ref ownerData)).Message);
        }

        [Fact]
        public void ConexionPerdida_VuelveAIniciarSesionYRepiteLaLlamada()
        {
            IniciarSesion(g_kSoSalud);
            Ejecutar("CREATE TABLE camas (id INTEGER)");
            Midas.IAppServer appServer = g_kSoSalud;
            object salida;
            object parametros = null;
            object ownerData = null;
            int registros;

            // Mono avisa la conexión perdida como tiempo agotado, que EjecutarSQL no repite: se ve en AS_GetRecords
            Ejecutar("INSERT INTO camas VALUES (1)");
            ReiniciarServidor();
            // The row inserted before the restart is still returned, because the stub's database
            // is static and outlives the host.
            Assert.Equal("1", appServer.AS_GetRecords("camas", -1, out registros, 0, "", ref parametros, ref ownerData));
            // Generic no vuelve a conectar; va al final porque Mono no marca como fallido el canal perdido
            ReiniciarServidor();
            Assert.Throws<COMException>(() => g_kSoSalud.Generic(new object[] { "a" }, out salida));
        }

        [Fact]
        public async Task TiempoAgotado_VuelveAIniciarSesionSinRepetirLaLlamada()
        {
            IniciarSesion(g_kSoSalud);
            Ejecutar("CREATE TABLE conteos (n INTEGER)");
            // The second client has its own session. The stub runs all statements under a lock on
            // its single connection, so this client's insert has to wait behind the slow
            // statement.
            KSoSalud otro = new KSoSalud();
            otro.Set_Appserver("localhost:" + g_puerto, "KSoSaludWCF");
            IniciarSesion(otro);
            object datos;
            string error;
            object ownerData = null;
            int errores;

            // La sentencia ocupa el servidor cerca de minuto y medio; el cliente espera un minuto
            Task<COMException> lenta = Task.Run(() => Assert.Throws<COMException>(() => g_kSoSalud.EjecutarSQL(
                new object[] { "WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 270000000) "
                    + "INSERT INTO conteos SELECT count(*) FROM c" }, out datos, out error)));
            await Task.Delay(1000);
            Assert.Throws<COMException>(() => otro.AS_ApplyUpdates("conteos", "1", -1, out errores, ref ownerData));
            Assert.Contains("ingrese nuevamente", (await lenta).Message);
            // This filter leaves out the "1" that the other client may have inserted. A repeated
            // slow statement would add a second 270000000 row, so a single row shows it ran once.
            Assert.Equal(new object[] { "270000000" }, Ejecutar("SELECT n FROM conteos WHERE n > 1"));
            otro.Dispose();
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            IniciarSesion(g_kSoSalud);
            g_kSoSalud.Dispose();
            object salida;
            // After Dispose, any call on the same instance is expected to fail with a
            // COMException.
            Assert.Throws<COMException>(() => g_kSoSalud.Generic(new object[] { "a" }, out salida));
        }
    }
}
