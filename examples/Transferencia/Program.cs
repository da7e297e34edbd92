/*
 * Command-line front end that either moves a file through ServiciosA3Equipo or prints the transfer
 * configuration returned by the security web service. "subir" or "bajar" with URL, ticket and
 * local path runs the synchronous upload or download. "configuracion" with a URL starts the
 * asynchronous GetTransferConfiguration call and blocks until its callback fires. The exit code is
 * 0 on success, 1 when the transfer or request fails (message on stderr) and 2 for unrecognised
 * arguments.
 */
using System;
using System.Threading;

namespace ServiciosA3Equipo.Ejemplos
{
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 4 && (args[0] == "subir" || args[0] == "bajar"))
            {
                try
                {
                    ServiciosA3Equipo servicios = new ServiciosA3Equipo();
                    if (args[0] == "subir")
                    {
                        servicios.SubirFichero(args[1], args[2], args[3]);
                    }
                    else
                    {
                        servicios.BajarFichero(args[1], args[2], args[3]);
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                    // Any failure from the transfer ends here, so "OK" is printed only after a
                    // completed call.
                    return 1;
                }
                Console.WriteLine("OK");
                return 0;
            }
            if (args.Length == 2 && args[0] == "configuracion")
            {
                int exitCode = 0;
                // The event keeps Main from returning before the completion callback has written
                // its output and set exitCode.
                ManualResetEvent completed = new ManualResetEvent(false);
                A3EquipoUtils service = new A3EquipoUtils(args[1] + "/A3WebServices/Seguridad.asmx");
                service.GetTransferConfigurationCompleted += delegate(object sender, GetTransferConfigurationCompletedEventArgs e)
                {
                    if (e.Error == null)
                    {
                        Console.WriteLine(e.Result.OuterXml);
                    }
                    else
                    {
                        Console.Error.WriteLine(e.Error.Message);
                        exitCode = 1;
                    }
                    completed.Set();
                };
                service.GetTransferConfigurationAsync("WS");
                completed.WaitOne();
                return exitCode;
            }
            Console.Error.WriteLine("Uso: Transferencia.exe subir|bajar URL TicketID LocalFile | configuracion URL");
            return 2;
        }
    }
}
