using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;

namespace ServiciosA3Equipo
{
    public class ServiciosA3Equipo
    {
        private const string ca3lblMsgError0 = "Ha ocurrido el siguiente error:";
        private const string ca3lblMsgError1 = "No se ha podido establecer una conexión con el servidor";
        private const string ca3lblMsgError2 = "La propiedad protocolo es incorrecta";
        private const string ca3lblMsgError3 = "El protocolo de conexión utilizado es diferente a http://";
        private const string ca3lblMsgError4 = "La opción 'Session Coockie' esta desabilitada";
        private const string ca3lblMsgError5 = "La opción 'Security Cookie' esta desabilitada";
        private const string ca3lblMsgError6 = "La ruta local especificada es incorrecta";
        private const string ca3lblMsgError7 = "La ruta remota especificada es incorrecta";
        private const string ca3lblMsgError8 = "No se encuentra el servidor o accesso denegado";
        private const string ca3lblMsgError9 = "Se ha perdido la conexión con el servidor";

        public ServiciosA3Equipo()
        {
        }

        private bool ValidateServerCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        private Hashtable ConfigureWSCall(string URL)
        {
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
            if (URL.EndsWith("/"))
            {
                URL += "A3WebServices/Seguridad.asmx";
            }
            else
            {
                URL += "/A3WebServices/Seguridad.asmx";
            }
            A3EquipoUtils service = null;
            try
            {
                service = new A3EquipoUtils(URL);
            }
            catch (Exception)
            {
                ThrowException(15, string.Empty);
            }
            XmlNode configuration = service.GetTransferConfiguration("WS");
            Hashtable settings = new Hashtable();
            if (configuration.SelectSingleNode("Protocol") != null)
            {
                settings.Add("Protocol", configuration.SelectSingleNode("Protocol").InnerText);
            }
            else
            {
                ThrowException(13, string.Empty);
            }
            if (configuration.SelectSingleNode("DomainServer") != null)
            {
                settings.Add("DomainName", configuration.SelectSingleNode("DomainServer").InnerText);
            }
            if (configuration.SelectSingleNode("Server") != null)
            {
                string server = configuration.SelectSingleNode("Server").InnerText;
                if (!server.EndsWith("/"))
                {
                    server += "/";
                }
                settings.Add("Server", server);
            }
            else
            {
                ThrowException(14, string.Empty);
            }
            return settings;
        }

        private void ThrowException(int errCode, string exMessage)
        {
            switch (errCode)
            {
                case 1:
                    throw new Exception(ca3lblMsgError0 + ": " + ca3lblMsgError1);
                case 2:
                    throw new Exception(ca3lblMsgError0 + ": " + ca3lblMsgError2);
                case 3:
                    throw new Exception(ca3lblMsgError0 + ": " + ca3lblMsgError3);
                case 4:
                    throw new Exception(ca3lblMsgError0 + ": " + ca3lblMsgError4);
                case 5:
                    throw new Exception(ca3lblMsgError0 + ": " + ca3lblMsgError5);
                case 6:
                    throw new Exception(ca3lblMsgError0 + ": " + ca3lblMsgError6);
                case 7:
                    throw new Exception(ca3lblMsgError0 + ": " + ca3lblMsgError7);
                case 8:
                    throw new Exception(ca3lblMsgError0 + ": " + ca3lblMsgError8);
                case 9:
                    throw new Exception(ca3lblMsgError0 + ": " + ca3lblMsgError9);
                case 10:
                    throw new Exception("No se ha podido crear el objeto A3FileTransfer.ocx");
                case 11:
                    throw new Exception("Fichero LocalFile no existe o el acceso ha sido denegado");
                case 13:
                    throw new Exception("El fichero de configuración de transferencia no tiene especificado el parámetro Protocol");
                case 14:
                    throw new Exception("El fichero de configuración de transferencia no tiene especificado el parámetro Server");
                case 15:
                    throw new Exception("No se ha podido establecer la referencia con el WS de Seguridad");
                default:
                    throw new Exception("Error no controlado al subir/bajar fichero: " + exMessage);
            }
        }

        private static void SetServicePointManagerProtocol()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        public void SubirFichero(string URL, string TicketID, string LocalFile)
        {
            SetServicePointManagerProtocol();
            try
            {
                Hashtable settings = ConfigureWSCall(URL);
                if (settings != null)
                {
                    if (settings["Server"].ToString().StartsWith("ftp"))
                    {
                        UploadByFTP(TicketID, LocalFile, (string)settings["Server"], (string)settings["DomainName"]);
                    }
                    else
                    {
                        UploadByHTTP(TicketID, LocalFile, (string)settings["Server"], (string)settings["DomainName"]);
                    }
                }
                else
                {
                    ThrowException(12, "No se ha podido conectar con el servidor");
                }
            }
            catch (Exception ex)
            {
                ThrowException(12, ex.Message);
            }
        }

        public void BajarFichero(string URL, string TicketID, string LocalFile)
        {
            SetServicePointManagerProtocol();
            try
            {
                Hashtable settings = ConfigureWSCall(URL);
                if (settings != null)
                {
                    if (settings["Protocol"].ToString().StartsWith("ftp"))
                    {
                        DownLoadByFTP(TicketID, LocalFile, (string)settings["Server"], (string)settings["DomainName"]);
                    }
                    else
                    {
                        DownLoadByHTTP(TicketID, LocalFile, (string)settings["Server"], (string)settings["DomainName"]);
                    }
                }
                else
                {
                    ThrowException(12, "No se ha podido conectar con el servidor");
                }
            }
            catch (Exception ex)
            {
                ThrowException(12, ex.Message);
            }
        }

        private Uri CreateUriFtp(string serverName, string ticketID)
        {
            serverName = serverName.Replace("ftpes", "ftp");
            return new Uri(serverName + ticketID + ".zip");
        }

        private Uri CreateUriHttp(string serverName, string ticketID)
        {
            return new Uri(serverName + ticketID + ".zip");
        }

        private NetworkCredential SetCredentialsForFTP(string domainName)
        {
            NetworkCredential credential;
            if (string.IsNullOrEmpty(domainName))
            {
                credential = new NetworkCredential("<ftp-user>", "<ftp-password>");
            }
            else
            {
                credential = new NetworkCredential("<ftp-user>", "<ftp-password>", domainName);
            }
            return credential;
        }

        private static NetworkCredential SetCredentialsForHTTP(string domainName)
        {
            return new NetworkCredential("<http-user>", "<http-password>", "");
        }

        private void DownLoadByFTP(string ticketID, string localFile, string serverName, string domain)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(CreateUriFtp(serverName, ticketID));
            request.Credentials = SetCredentialsForFTP(domain);
            request.Method = "RETR";
            request.EnableSsl = true;
            request.Timeout = 15000;
            using (Stream responseStream = request.GetResponse().GetResponseStream())
            {
                using (Stream fileStream = File.Create(localFile))
                {
                    responseStream.CopyTo(fileStream);
                }
            }
        }

        private void UploadByFTP(string ticketID, string localFile, string server, string domain)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(CreateUriFtp(server, ticketID));
            request.Credentials = SetCredentialsForFTP(domain);
            request.Method = "STOR";
            request.EnableSsl = true;
            request.Timeout = 15000;
            using (FileStream fileStream = File.OpenRead(localFile))
            {
                using (Stream requestStream = request.GetRequestStream())
                {
                    byte[] buffer = new byte[262145];
                    int bytesRead = fileStream.Read(buffer, 0, buffer.Length);
                    while (bytesRead > 0)
                    {
                        requestStream.Write(buffer, 0, bytesRead);
                        bytesRead = fileStream.Read(buffer, 0, bytesRead);
                    }
                }
            }
        }

        private void DownLoadByHTTP(string ticketID, string localFile, string serverName, string domain)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(CreateUriHttp(serverName, ticketID));
            request.Credentials = SetCredentialsForHTTP(domain);
            request.Method = "GET";
            request.Timeout = 15000;
            using (Stream responseStream = request.GetResponse().GetResponseStream())
            {
                using (Stream fileStream = File.Create(localFile))
                {
                    responseStream.CopyTo(fileStream);
                }
            }
        }

        private void UploadByHTTP(string ticketID, string localFile, string server, string domain)
        {
            NameValueCollection formValues = new NameValueCollection();
            formValues.Add("id", "TTR");
            formValues.Add("btn-submit-photo", "Upload");
            HttpUploadFile(domain, CreateUriHttp(server, ticketID).AbsoluteUri, localFile, "file", "multipart/form-data", formValues);
        }

        private static void HttpUploadFile(string domain, string url, string file, string paramName, string contentType, NameValueCollection nvc)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "PUT";
            request.Accept = "*/*";
            request.UserAgent = "A3FileTransfer";
            request.KeepAlive = true;
            string user = "<http-user>";
            string password = "<http-password>";
            string token = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(user + ":" + password));
            request.Headers.Add("Authorization", "Basic " + token);
            using (Stream requestStream = request.GetRequestStream())
            {
                using (FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    byte[] buffer = new byte[4096];
                    int bytesRead = fileStream.Read(buffer, 0, buffer.Length);
                    while (bytesRead > 0)
                    {
                        requestStream.Write(buffer, 0, bytesRead);
                        bytesRead = fileStream.Read(buffer, 0, buffer.Length);
                    }
                }
            }
            WebResponse response = null;
            try
            {
                response = request.GetResponse();
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
        }
    }

    [GeneratedCode("System.Web.Services", "2.0.50727.3053"), DebuggerStepThrough, DesignerCategory("code"), WebServiceBinding(Name = "SeguridadSoap", Namespace = "http://serverName/A3WebServices/")]
    public class A3EquipoUtils : SoapHttpClientProtocol
    {

        private SendOrPostCallback ConectarOperationCompleted;

        private SendOrPostCallback DesconectarOperationCompleted;

        private SendOrPostCallback GetTransferConfigurationOperationCompleted;

        private bool useDefaultCredentialsSetExplicitly;

        public A3EquipoUtils(string URL)
        {
            Url = URL;

            if (IsLocalFileSystemWebService(Url))
            {
                UseDefaultCredentials = true;
                useDefaultCredentialsSetExplicitly = false;
            }
            else
            {
                useDefaultCredentialsSetExplicitly = true;
            }

        }
        public new string Url
        {
            get
            {
                return base.Url;
            }
            set
            {
                if ((((IsLocalFileSystemWebService(base.Url) && !useDefaultCredentialsSetExplicitly) && !IsLocalFileSystemWebService(value))))
                {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }

        public new bool UseDefaultCredentials
        {
            get
            {
                return base.UseDefaultCredentials;
            }
            set
            {
                base.UseDefaultCredentials = value;
                useDefaultCredentialsSetExplicitly = true;
            }
        }

        public event GetTransferConfigurationCompletedEventHandler GetTransferConfigurationCompleted;

        [SoapDocumentMethod("http://serverName/A3WebServices/GetTransferConfiguration", RequestNamespace = "http://serverName/A3WebServices/", ResponseNamespace = "http://serverName/A3WebServices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetTransferConfiguration(string ConfigurationID)
        {
            object[] results = this.Invoke("GetTransferConfiguration", new object[] {
                    ConfigurationID});
            return ((XmlNode)(results[0]));
        }

        public void GetTransferConfigurationAsync(string ConfigurationID)
        {
            this.GetTransferConfigurationAsync(ConfigurationID, null);
        }

        public void GetTransferConfigurationAsync(string ConfigurationID, object userState)
        {
            if ((this.GetTransferConfigurationOperationCompleted == null))
            {
                this.GetTransferConfigurationOperationCompleted = new SendOrPostCallback(this.OnGetTransferConfigurationOperationCompleted);
            }
            this.InvokeAsync("GetTransferConfiguration", new object[] {
                        ConfigurationID}, this.GetTransferConfigurationOperationCompleted, userState);
        }

        private void OnGetTransferConfigurationOperationCompleted(object arg)
        {
            GetTransferConfigurationCompletedEventHandler handler = this.GetTransferConfigurationCompleted;
            if ((handler != null))
            {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                handler(this, new GetTransferConfigurationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        public new void CancelAsync(object userState)
        {
            base.CancelAsync(userState);
        }

        private bool IsLocalFileSystemWebService(string url)
        {
            if (((url == null || url == string.Empty)))
            {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024 && string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0)))
            {
                return true;
            }
            else {
                return false;
            }
        }
    }

    [GeneratedCode("System.Web.Services", "2.0.50727.3053")]
    public delegate void GetTransferConfigurationCompletedEventHandler(object sender, GetTransferConfigurationCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "2.0.50727.3053"), DebuggerStepThrough, DesignerCategory("code")]
    public partial class GetTransferConfigurationCompletedEventArgs : AsyncCompletedEventArgs
    {

        private object[] results;

        internal GetTransferConfigurationCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public XmlNode Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((XmlNode)(this.results[0]));
            }
        }
    }
}
