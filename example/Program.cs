/*
 * Command-line client that connects to the application server named by address and service, logs
 * in, appends two employee lines to the Empleados provider, then reads the provider back and
 * prints its records and the server date. It returns 1 on missing arguments or a rejected login
 * and 0 otherwise, and the finally block disposes the KNmSemhn instance on every exit path.
 */
using System;
using System.Text;
using KNmSemhnBD;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("Uso: Example.exe direccion:puerto servicio usuario clave");
                return 1;
            }

            var servidor = new KNmSemhn();
            try
            {
                servidor.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                if (servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
                {
                    Console.WriteLine("Ingreso rechazado: " + error);
                    return 1;
                }

                int errores;
                object owner = null;
                // Records are sent as UTF-8 text with one record per line.
                servidor.AS_ApplyUpdates("Empleados", Encoding.UTF8.GetBytes("1001 Ana Pérez\n1002 Luis Gómez"), -1, out errores, ref owner);

                int registros;
                // DBNull.Value sends no filter values, and the count of -1 below asks for every
                // record.
                object parametros = DBNull.Value;
                var paquete = (byte[])servidor.AS_GetRecords("Empleados", -1, out registros, 0, "", ref parametros, ref owner);
                Console.WriteLine("Empleados (" + registros + "):");
                Console.WriteLine(Encoding.UTF8.GetString(paquete));
                Console.WriteLine("Fecha del servidor: " + servidor.BuscarFechaServidor());
                return 0;
            }
            finally
            {
                servidor.Dispose();
            }
        }
    }
}
