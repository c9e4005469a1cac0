// Stand-in del back end de Kactus (el servicio WCF IKSoSaludWCF), no el servidor real: sirve una base
// SQLite en memoria para que KSoSalud corra fuera de Kactus. Cada tabla es un proveedor; los registros
// viajan como texto, una línea por fila con sus campos unidos por '|'.
using KSoSaludBD.ServiceReference;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace KSoSaludWCF
{
    [System.ServiceModel.ServiceBehavior(InstanceContextMode = System.ServiceModel.InstanceContextMode.PerSession,
        IncludeExceptionDetailInFaults = true)]
    public class KSoSaludWCF : IKSoSaludWCF
    {
        private static readonly SqliteConnection g_conexion = AbrirBase();
        private string g_usuario;
        private string g_empresa;

        public static System.ServiceModel.ServiceHost AbrirServidor(int pPuerto)
        {
            System.ServiceModel.ServiceHost host = new System.ServiceModel.ServiceHost(typeof(KSoSaludWCF));
            host.AddServiceEndpoint(typeof(IKSoSaludWCF),
                new System.ServiceModel.NetTcpBinding(System.ServiceModel.SecurityMode.None),
                "net.tcp://localhost:" + pPuerto + "/KSoSaludWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8090;
            AbrirServidor(puerto);
            Console.WriteLine("KSoSaludWCF en net.tcp://localhost:" + puerto + "/KSoSaludWCF");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        private static SqliteConnection AbrirBase()
        {
            SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            return conexion;
        }

        private void ValidarSesion()
        {
            if (g_usuario == null)
            {
                throw new System.ServiceModel.FaultException("Sesión no iniciada");
            }
        }

        /// <summary>
        /// Ejecuta la sentencia con los valores @p0, @p1... y devuelve a lo más pMaximo filas (todas si es negativo)
        /// </summary>
        private List<string> Consultar(string pSentencia, int pMaximo, params object[] pValores)
        {
            ValidarSesion();
            List<string> filas = new List<string>();
            lock (g_conexion)
            {
                using (SqliteCommand comando = new SqliteCommand(pSentencia, g_conexion))
                {
                    for (int i = 0; i < pValores.Length; i++)
                    {
                        comando.Parameters.AddWithValue("@p" + i, pValores[i]);
                    }
                    using (SqliteDataReader lector = comando.ExecuteReader())
                    {
                        while ((pMaximo < 0 || filas.Count < pMaximo) && lector.Read())
                        {
                            object[] campos = new object[lector.FieldCount];
                            lector.GetValues(campos);
                            filas.Add(string.Join("|", campos));
                        }
                    }
                }
            }
            return filas;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN.Length < 2 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0]))
                || string.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            g_usuario = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { g_usuario, DateTime.Now };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Consultar(Convert.ToString(pDataIN[0]), -1).ToArray<object>();
                pStError = "";
                return 0;
            }
            catch (SqliteException Ex)
            {
                pDataOUT = new object[0];
                pStError = Ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            return string.Join("\n", Consultar("SELECT name FROM sqlite_master WHERE type = 'table'", -1));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return string.Join("|", Consultar("SELECT name FROM pragma_table_info('" + ProviderName + "')", -1));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,
            ref object[] Params, ref object OwnerData)
        {
            List<string> filas = Consultar(CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText, Count);
            RecsOut = filas.Count;
            return string.Join("\n", filas);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount,
            ref object OwnerData)
        {
            List<string> fallidas = new List<string>();
            foreach (string fila in Convert.ToString(Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] campos = fila.Split('|');
                try
                {
                    Consultar("INSERT INTO " + ProviderName + " VALUES ("
                        + string.Join(", ", Enumerable.Range(0, campos.Length).Select(i => "@p" + i)) + ")", 0, campos);
                }
                catch (SqliteException)
                {
                    fallidas.Add(fila);
                    if (MaxErrors >= 0 && fallidas.Count >= MaxErrors)
                    {
                        break;
                    }
                }
            }
            ErrorCount = fallidas.Count;
            return fallidas.Count == 0 ? null : string.Join("\n", fallidas);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                Consultar(CommandText, -1);
            }
            catch (SqliteException Ex)
            {
                throw new System.ServiceModel.FaultException(Ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            return string.Join("|", Data);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidarSesion();
            return Row;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua,
            string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = Array.ConvertAll(pArrPrograma, programa =>
                (object)(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, programa + ".exe") + " " + pStParams));
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            g_empresa = Convert.ToString(pDataIN[0]);
            Console.WriteLine("Empresa " + g_empresa + " asignada a " + g_usuario);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidarSesion();
            Console.WriteLine("Salidas de " + pStCodProg + " actualizadas para " + g_usuario);
        }
    }
}
