/*
 * xUnit tests that run the KNmSemhn client against an in-process ServidorKactus host on a loopback
 * port and assert what each call returns or throws. The constructor gives each test a fresh host
 * and client, and Dispose ends both. Helpers log in, write newline-separated records and read them
 * back as UTF-8. ServidorKactus keeps providers in static storage but the login per session, so
 * restarting the host keeps the data and drops the login. The last tests use this to check logging
 * in again and the mapping of server faults to COMException.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KNmSemhnBD;
using Xunit;

namespace KNmSemhnBD.Tests
{
    public class KNmSemhnTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test takes the next port: 18731, then
        /// 18732, and so on.
        /// </summary>
        static int siguientePuerto = 18731;
        readonly string direccion = "127.0.0.1:" + siguientePuerto++;
        ServiceHost host;
        readonly KNmSemhn servidor = new KNmSemhn();

        public KNmSemhnTests()
        {
            // Opens the server on this test's port and points the client at the same address and
            // service name.
            host = KNmSemhnWCF.Program.AbrirServidor(direccion, "KNmSemhn");
            servidor.Set_Appserver(direccion, "KNmSemhn");
        }

        public void Dispose()
        {
            servidor.Dispose();
            // The client is disposed first, then Abort tears the host down without a graceful
            // close.
            host.Abort();
        }

        private void Ingresar()
        {
            object datos;
            string error;
            // ServidorKactus only checks that user and password are non-empty and keeps the login
            // in its per-session instance, so tests log in before any other call.
            Assert.Equal(0, servidor.ProgramLogin(new object[] { "usuario", "clave" }, out datos, out error));
        }

        private void Escribir(string proveedor, string registros)
        {
            int errores;
            object owner = null;
            // ServidorKactus returns null and zero errors here, so this asserts that the client
            // hands the null back as DBNull.Value.
            Assert.Equal(DBNull.Value, servidor.AS_ApplyUpdates(proveedor, Encoding.UTF8.GetBytes(registros), -1, out errores, ref owner));
            Assert.Equal(0, errores);
        }

        private string Leer(string proveedor, int cantidad, object parametros, out int registros)
        {
            object owner = null;
            return Encoding.UTF8.GetString((byte[])servidor.AS_GetRecords(proveedor, cantidad, out registros, 0, "", ref parametros, ref owner));
        }

        [Fact]
        public void ProgramLogin_RespondeCeroConDatosOUnoConElErrorDelServidor()
        {
            object datos;
            string error;
            Assert.Equal(0, servidor.ProgramLogin(new object[] { "usuario", "clave" }, out datos, out error));
            Assert.Equal("usuario", ((object[])datos)[0]);
            // An empty password makes the server answer 1, and its message must arrive in error.
            Assert.Equal(1, servidor.ProgramLogin(new object[] { "usuario", "" }, out datos, out error));
            Assert.Equal("Usuario o clave vacíos", error);
        }

        [Fact]
        public void AS_ApplyUpdates_EscribeLosRegistrosYDevuelveDBNull()
        {
            Ingresar();
            Escribir("Escritos", "1 Ana\n2 Luis");
            int registros;
            Assert.Equal("1 Ana\n2 Luis", Leer("Escritos", -1, DBNull.Value, out registros));
            Assert.Equal(2, registros);
        }

        [Fact]
        public void AS_GetRecords_EnviaLosParametrosDelArregloYLaCantidad()
        {
            Ingresar();
            Escribir("Leidos", "1 Ana Sur\n2 Luis Sur\n3 Eva Sur\n4 Ana Norte");
            int registros;
            // The server keeps records that contain every non-empty parameter, so "Sur" matches
            // the first three lines and "" is dropped; a count of 1 then leaves only "1 Ana Sur".
            Assert.Equal("1 Ana Sur", Leer("Leidos", 1, new object[] { "Sur", "" }, out registros));
            Assert.Equal(1, registros);
        }

        [Fact]
        public void AS_GetRecords_AceptaUnSoloValorODBNullComoParametros()
        {
            Ingresar();
            Escribir("Parametros", "1 Ana\n2 Luis");
            int registros;
            // A single value must act as a one-item filter, and DBNull.Value as no filter, which
            // returns both records.
            Assert.Equal("2 Luis", Leer("Parametros", -1, "Luis", out registros));
            Assert.Equal("1 Ana\n2 Luis", Leer("Parametros", -1, DBNull.Value, out registros));
        }

        [Fact]
        public void PeticionesAlProveedor_LleganAlServidor()
        {
            Ingresar();
            // With "1 Ana" written twice, GetParams counts 3 lines and Execute below removes both
            // copies.
            Escribir("Peticiones", "1 Ana\n2 Luis\n1 Ana");
            object owner = null;
            Assert.Contains("Peticiones", ((string)servidor.AS_GetProviderNames()).Split(','));
            Assert.Equal(3, servidor.AS_GetParams("Peticiones", ref owner));
            // The server returns lines that start with the row bytes, so the prefix "2" selects
            // only "2 Luis".
            Assert.Equal("2 Luis", Encoding.UTF8.GetString((byte[])servidor.AS_RowRequest("Peticiones", Encoding.UTF8.GetBytes("2"), 0, ref owner)));
            Assert.Equal("a,b", servidor.AS_DataRequest("Peticiones", new object[] { "a", "b" }));
            // The server joins the data with commas, and DBNull.Value must come back as an empty
            // string.
            Assert.Equal("", servidor.AS_DataRequest("Peticiones", DBNull.Value));
            object parametros = null;
            servidor.AS_Execute("Peticiones", "1 Ana", ref parametros, ref owner);
            // RemoveAll's count lands in the ref parameter: the two "1 Ana" lines give 2.
            Assert.Equal(2, parametros);
        }

        [Fact]
        public void Generic_DevuelveLosDatosDelServidor()
        {
            Ingresar();
            object datos;
            Assert.Equal(2, servidor.Generic(new object[] { "a", 7 }, out datos));
            // The server returns the item count and the input array reversed.
            Assert.Equal(new object[] { 7, "a" }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            Ingresar();
            // Client and server read the same machine clock, so a window of one minute around now
            // is enough.
            Assert.InRange(servidor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RegistraLaSalidaDelPrograma()
        {
            Ingresar();
            servidor.ActualizarSalidas("NMSEMHN");
            // Salidas is static, so the test process can read the entry directly.
            Assert.Contains("NMSEMHN", KNmSemhnWCF.ServidorKactus.Salidas);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_UsaLaEmpresaAsignada()
        {
            Ingresar();
            // The company lives in the session's service instance, so it must be set on the same
            // session that asks for paths.
            servidor.AsignaEmpresa(new object[] { "EMP01" });
            object rutas;
            servidor.BuscarPathProgramaArreglo(new object[] { "NMSEMHN" }, "-p", "A", "usuario", out rutas);
            // Each path is company + "/" + program + ".exe" + " " + params, giving
            // "EMP01/NMSEMHN.exe -p".
            Assert.Equal(new object[] { "EMP01/NMSEMHN.exe -p" }, rutas);
        }

        [Fact]
        public void GenerarRMT_DevuelveLoQueCalculaElServidor()
        {
            Ingresar();
            Assert.Equal(3, servidor.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_DevuelveLosRegistrosDeLaConsulta()
        {
            Ingresar();
            Escribir("Consultados", "1 Ana");
            object datos;
            string error;
            // The server accepts only SELECT * FROM name, in any letter case, and returns that
            // provider's lines.
            Assert.Equal(0, servidor.EjecutarSQL(new object[] { "select * from Consultados" }, out datos, out error));
            Assert.Equal(new object[] { "1 Ana" }, datos);
        }

        private void ReiniciarServidor()
        {
            // Records are static and survive the restart on the same address, but the login held
            // by the old session does not.
            host.Close();
            host = KNmSemhnWCF.Program.AbrirServidor(direccion, "KNmSemhn");
        }

        [Fact]
        public void AS_GetRecords_IngresaDeNuevoCuandoSePierdeLaSesion()
        {
            Ingresar();
            Escribir("Recuperados", "1 Ana");
            ReiniciarServidor();
            int registros;
            // This passes only if the client logs in again after its session is lost.
            Assert.Equal("1 Ana", Leer("Recuperados", -1, DBNull.Value, out registros));
        }

        [Fact]
        public void SesionPerdida_EjecutarSQLIngresaDeNuevoYGenericFalla()
        {
            Ingresar();
            Escribir("Reingreso", "1 Ana");
            ReiniciarServidor();
            object datos;
            string error;
            Assert.Equal(0, servidor.EjecutarSQL(new object[] { "SELECT * FROM Reingreso" }, out datos, out error));
            ReiniciarServidor();
            // After a second restart, Generic is expected to fail with COMException instead of
            // logging in again.
            Assert.Throws<COMException>(() => servidor.Generic(new object[] { "a" }, out datos));
        }

        [Fact]
        public void FallasDelServidor_LleganComoCOMExceptionConSuMensaje()
        {
            Ingresar();
            int registros;
            // The server's FaultException text must reach the caller as the COMException message.
            Assert.Equal("Proveedor no existe: Ninguno", Assert.Throws<COMException>(() => Leer("Ninguno", -1, DBNull.Value, out registros)).Message);
            Assert.Equal("Código de programa vacío", Assert.Throws<COMException>(() => servidor.ActualizarSalidas("")).Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Ingresar();
            servidor.Dispose();
            // Calls after Dispose must throw COMException.
            Assert.Throws<COMException>(() => servidor.BuscarFechaServidor());
        }
    }
}
