// Stand-in for the Kactus application server, which is not rebuilt here: it keeps records in memory and answers IKNmSemhnWCF over net.tcp.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using KNmSemhnBD.ServiceReference;

namespace KNmSemhnWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKactus : IKNmSemhnWCF
    {
        static readonly Dictionary<string, List<string>> proveedores = new Dictionary<string, List<string>>();
        public static readonly List<string> Salidas = new List<string>();

        string usuario = null;
        string empresa = "";

        private void ValidaSesion()
        {
            if (usuario == null)
                throw new FaultException("Sesión no iniciada");
        }

        private static List<string> Registros(string ProviderName)
        {
            List<string> registros;
            if (!proveedores.TryGetValue(ProviderName, out registros))
                throw new FaultException("Proveedor no existe: " + ProviderName);
            return registros;
        }

        private static byte[] Paquete(IEnumerable<string> registros)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", registros));
        }

        private static string[] Lineas(object paquete)
        {
            return Encoding.UTF8.GetString((byte[])paquete).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var user = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            var password = pDataIN.Length > 1 ? pDataIN[1] as string : null;
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave vacíos";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { user, Guid.NewGuid().ToString() };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidaSesion();
            lock (proveedores)
            {
                if (!proveedores.ContainsKey(ProviderName))
                    proveedores[ProviderName] = new List<string>();
                proveedores[ProviderName].AddRange(Lineas(Delta));
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidaSesion();
            var filtros = Params.Select(p => Convert.ToString(p)).Where(p => p != "").ToArray();
            lock (proveedores)
            {
                var registros = Registros(ProviderName).Where(r => filtros.All(r.Contains));
                if (Count != -1)
                    registros = registros.Take(Count);
                var lista = registros.ToList();
                RecsOut = lista.Count;
                return Paquete(lista);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidaSesion();
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            ValidaSesion();
            lock (proveedores)
                return string.Join(",", proveedores.Keys.OrderBy(n => n, StringComparer.Ordinal));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidaSesion();
            lock (proveedores)
                return Registros(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidaSesion();
            var inicio = Encoding.UTF8.GetString((byte[])Row);
            lock (proveedores)
                return Paquete(Registros(ProviderName).Where(r => r.StartsWith(inicio, StringComparison.Ordinal)).ToList());
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidaSesion();
            lock (proveedores)
                Params = Registros(ProviderName).RemoveAll(r => r == CommandText);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidaSesion();
            pDataOUT = pDataIN.Reverse().ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidaSesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidaSesion();
            if (string.IsNullOrEmpty(pStCodProg))
                throw new FaultException("Código de programa vacío");
            lock (Salidas)
                Salidas.Add(pStCodProg);
            Console.WriteLine("Salida registrada: " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidaSesion();
            var sufijo = string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams;
            pDataOUT = pArrPrograma.Select(p => (object)(empresa + "/" + p + ".exe" + sufijo)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidaSesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidaSesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidaSesion();
            pDataOUT = new object[0];
            var sql = Convert.ToString(pDataIN[0]);
            var consulta = Regex.Match(sql, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!consulta.Success)
            {
                pStError = "Consulta no soportada: " + sql;
                return 1;
            }
            lock (proveedores)
            {
                List<string> registros;
                if (!proveedores.TryGetValue(consulta.Groups[1].Value, out registros))
                {
                    pStError = "Proveedor no existe: " + consulta.Groups[1].Value;
                    return 1;
                }
                pDataOUT = registros.ToArray<object>();
            }
            pStError = "";
            return 0;
        }
    }

    public static class Program
    {
        public static ServiceHost AbrirServidor(string direccion, string servicio)
        {
            var host = new ServiceHost(typeof(ServidorKactus));
            host.AddServiceEndpoint(typeof(IKNmSemhnWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://" + direccion + "/" + servicio);
            host.Open();
            return host;
        }

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Uso: KNmSemhnWCF.exe direccion:puerto servicio");
                return 1;
            }
            AbrirServidor(args[0], args[1]);
            Console.WriteLine("Escuchando en net.tcp://" + args[0] + "/" + args[1]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
