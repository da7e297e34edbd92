/*
 * xUnit tests drive ServiciosA3Equipo against local HTTP and FTP servers and compare transferred
 * bytes with the originals. SubirYComparar and BajarYComparar give each run a new Guid ticket and
 * check the server-side copy named ticket.zip. Configurar writes a WS.xml into a fresh folder of
 * the web root, so a test can serve its own transfer configuration. The remaining tests check the
 * asynchronous configuration call and the exact error messages for bad URLs, incomplete
 * configurations and missing tickets.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace ServiciosA3Equipo.Tests
{
    // Run under stubs/run, which starts the stand-ins and sets STUBS_WWW and STUBS_FTP.
    public class TransferenciaTests
    {
        private const string URLHttp = "http://localhost:8081/http";
        private const string URLFtp = "http://localhost:8081/ftp";
        /// <summary>
        /// If either variable is unset the field is null, and Path.Combine then throws before any
        /// transfer starts.
        /// </summary>
        private static readonly string www = Environment.GetEnvironmentVariable("STUBS_WWW");
        private static readonly string ftp = Environment.GetEnvironmentVariable("STUBS_FTP");

        private static string CrearFichero(string nombre)
        {
            string fichero = Path.Combine(Path.GetTempPath(), nombre);
            byte[] contenido = new byte[300000];
            new Random().NextBytes(contenido);
            File.WriteAllBytes(fichero, contenido);
            return fichero;
        }

        private static string Configurar(string carpeta, string configuracion)
        {
            Directory.CreateDirectory(Path.Combine(www, carpeta, "A3WebServices"));
            File.WriteAllText(Path.Combine(www, carpeta, "A3WebServices", "WS.xml"), configuracion);
            return "http://localhost:8081/" + carpeta;
        }

        /// <summary>
        /// The upload must store the local file unchanged as &lt;ticket&gt;.zip in carpetaRemota.
        /// </summary>
        private static void SubirYComparar(string URL, string carpetaRemota)
        {
            string ticket = Guid.NewGuid().ToString();
            string local = CrearFichero(ticket + ".local");
            new ServiciosA3Equipo().SubirFichero(URL, ticket, local);
            Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(Path.Combine(carpetaRemota, ticket + ".zip")));
        }

        /// <summary>
        /// Seeds the remote folder with a random &lt;ticket&gt;.zip first, then downloads it to
        /// &lt;ticket&gt;.bajado in the temp folder and compares both byte arrays.
        /// </summary>
        private static void BajarYComparar(string URL, string carpetaRemota)
        {
            string ticket = Guid.NewGuid().ToString();
            string remoto = CrearFichero(ticket + ".zip");
            Directory.CreateDirectory(carpetaRemota);
            File.Copy(remoto, Path.Combine(carpetaRemota, ticket + ".zip"));
            string local = Path.Combine(Path.GetTempPath(), ticket + ".bajado");
            new ServiciosA3Equipo().BajarFichero(URL, ticket, local);
            Assert.Equal(File.ReadAllBytes(remoto), File.ReadAllBytes(local));
        }

        [Fact]
        public void SubirFicheroPorHttp()
        {
            SubirYComparar(URLHttp, Path.Combine(www, "http", "ficheros"));
        }

        [Fact]
        public void BajarFicheroPorHttp()
        {
            BajarYComparar(URLHttp, Path.Combine(www, "http", "ficheros"));
        }

        [Fact]
        public void SubirFicheroPorFtps()
        {
            SubirYComparar(URLFtp, ftp);
        }

        [Fact]
        public void BajarFicheroPorFtps()
        {
            BajarYComparar(URLFtp, ftp);
        }

        [Fact]
        public void SubirFicheroPorFtpsConDominio()
        {
            // Only DomainServer differs between the two configurations: with A3 the upload must
            // reach the FTP folder, and with OTRO SubirFichero must throw exactly
            // System.Exception.
            string configuracion = "<Configuration><Protocol>ftpes</Protocol><Server>ftpes://localhost:2121</Server><DomainServer>{0}</DomainServer></Configuration>";
            SubirYComparar(Configurar(Guid.NewGuid().ToString(), string.Format(configuracion, "A3")), ftp);
            string URLOtroDominio = Configurar(Guid.NewGuid().ToString(), string.Format(configuracion, "OTRO"));
            Assert.Throws<Exception>(() => new ServiciosA3Equipo().SubirFichero(URLOtroDominio, "ticket", CrearFichero(Guid.NewGuid().ToString())));
        }

        private static GetTransferConfigurationCompletedEventArgs PedirConfiguracion(string URL)
        {
            GetTransferConfigurationCompletedEventArgs resultado = null;
            ManualResetEvent completado = new ManualResetEvent(false);
            A3EquipoUtils service = new A3EquipoUtils(URL + "/A3WebServices/Seguridad.asmx");
            service.GetTransferConfigurationCompleted += delegate(object sender, GetTransferConfigurationCompletedEventArgs e)
            {
                resultado = e;
                completado.Set();
            };
            service.GetTransferConfigurationAsync("WS");
            // The 30-second limit fails the test instead of hanging it when the callback never
            // runs; resultado is read only after the event is set.
            Assert.True(completado.WaitOne(30000));
            return resultado;
        }

        [Fact]
        public void ConfiguracionAsincrona()
        {
            Assert.Equal("http", PedirConfiguracion(URLHttp).Result.SelectSingleNode("Protocol").InnerText);
            // A base URL with no service behind it must report the failure through e.Error rather
            // than by throwing.
            GetTransferConfigurationCompletedEventArgs sinConfiguracion = PedirConfiguracion("http://localhost:8081/nada");
            Assert.NotNull(sinConfiguracion.Error);
        }

        private static void AssertErrorAlSubir(string URL, string mensaje)
        {
            // Assert.Throws matches only System.Exception itself, and the message must equal the
            // fixed prefix followed by the given text.
            Exception ex = Assert.Throws<Exception>(() => new ServiciosA3Equipo().SubirFichero(URL, "ticket", CrearFichero(Guid.NewGuid().ToString())));
            Assert.Equal("Error no controlado al subir/bajar fichero: " + mensaje, ex.Message);
        }

        [Fact]
        public void URLSinEsquema()
        {
            AssertErrorAlSubir("servidor", "No se ha podido establecer la referencia con el WS de Seguridad");
        }

        [Theory]
        [InlineData("<Configuration><Server>http://localhost:8081/http/ficheros</Server></Configuration>", "El fichero de configuración de transferencia no tiene especificado el parámetro Protocol")]
        [InlineData("<Configuration><Protocol>http</Protocol></Configuration>", "El fichero de configuración de transferencia no tiene especificado el parámetro Server")]
        public void ConfiguracionIncompleta(string configuracion, string mensaje)
        {
            // Each case omits Protocol or Server, and the expected message names the missing
            // parameter.
            AssertErrorAlSubir(Configurar(Guid.NewGuid().ToString(), configuracion), mensaje);
        }

        [Fact]
        public void BajarTicketQueNoExiste()
        {
            // A new Guid ticket has no file on the HTTP server, so the wrapped error must include
            // the 404 status.
            Exception ex = Assert.Throws<Exception>(() => new ServiciosA3Equipo().BajarFichero(URLHttp, Guid.NewGuid().ToString(), Path.GetTempFileName()));
            Assert.StartsWith("Error no controlado al subir/bajar fichero: ", ex.Message);
            Assert.Contains("404", ex.Message);
        }
    }
}
