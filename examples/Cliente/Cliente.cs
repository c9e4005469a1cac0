// Ejemplo: hace la parte del host Delphi, que crea el objeto COM KSoSaludBD.KSoSalud, con KSoSalud directamente.
// Uso: Cliente.exe <servidor> <servicio> <usuario> <clave> [sentencia SQL ...]
using KSoSaludBD;
using System;
using System.Runtime.InteropServices;

namespace Cliente
{
    public class Cliente
    {
        /// <summary>
        /// Returns 0 when every call succeeds. Returns 1 when login is refused or any call raises a
        /// COMException.
        /// </summary>
        public static int Main(string[] args)
        {
            KSoSalud kSoSalud = new KSoSalud();
            try
            {
                object datosLogin;
                string error;

                kSoSalud.Set_Appserver(args[0], args[1]);
                // A nonzero result means the login was refused. The error text is printed and the
                // program stops before any other call.
                if (kSoSalud.ProgramLogin(new object[] { args[2], args[3] }, out datosLogin, out error) != 0)
                {
                    Console.WriteLine(error);
                    return 1;
                }
                Console.WriteLine("Fecha del servidor: " + kSoSalud.BuscarFechaServidor());

                // Each argument from the fifth on is sent as one statement. The program prints the
                // statement, its result code and the error text, then one indented line per
                // returned row.
                for (int i = 4; i < args.Length; i++)
                {
                    object filas;
                    int resultado = kSoSalud.EjecutarSQL(new object[] { args[i] }, out filas, out error);
                    Console.WriteLine(args[i] + " -> " + resultado + " " + error);
                    foreach (object fila in (object[])filas)
                    {
                        Console.WriteLine("    " + fila);
                    }
                }

                // The same object also serves as the MIDAS IAppServer. Provider names arrive as
                // one newline-separated string, which is split here with empty entries dropped.
                Midas.IAppServer appServer = kSoSalud;
                foreach (string proveedor in appServer.AS_GetProviderNames().ToString()
                    .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int registros;
                    object parametros = DBNull.Value;
                    object ownerData = null;
                    // A Count of -1 with an empty CommandText reads the whole provider, as the
                    // tests do. registros receives the number of records returned.
                    object datos = appServer.AS_GetRecords(proveedor, -1, out registros, 0, "", ref parametros,
                        ref ownerData);
                    Console.WriteLine("Proveedor " + proveedor + " (" + registros + " registros):");
                    Console.WriteLine(datos);
                }
                return 0;
            }
            catch (COMException Ex)
            {
                Console.WriteLine(Ex.Message);
                return 1;
            }
            finally
            {
                // Runs on every exit path, including the early return after a failed login.
                kSoSalud.Dispose();
            }
        }
    }
}
