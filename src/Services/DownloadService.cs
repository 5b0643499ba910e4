/*
 * Fetches an update manifest over HTTP and downloads one executable, optionally through a
 * configured proxy. GetVersion reads the XML at XmlUrl, which the WELLEVIA_UPDATES_URL environment
 * variable can override. It picks the product whose Name equals App.AppName and fills Version,
 * Size and Url. GetFile downloads from that Url into the install folder, so it depends on
 * GetVersion having run first. Both methods clear Error at the start and store failures in Error
 * instead of throwing, so callers check HasError after each call.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Serialization;

namespace wellevia.Services
{
    internal class DownloadService
    {
        private static readonly string XmlUrl = Environment.GetEnvironmentVariable("WELLEVIA_UPDATES_URL") ?? "https://www.wellevia.example/updates.xml";

        internal string Version { get; set; }
        internal string Size { get; set; }
        internal Uri Url { get; set; }
        /// <summary>
        /// Error is the only failure signal; a null or empty value means the last call caught no
        /// exception.
        /// </summary>
        internal bool HasError => !string.IsNullOrEmpty(Error);
        internal string Error { get; set; }
        internal string ProxyServer { get; set; }
        internal string ProxyPort { get; set; }
        internal string ProxyUsername { get; set; }
        internal string ProxyPassword { get; set; }

        internal void GetFile(string installationFolder)
        {
            Error = null;
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Proxy = WebRequest.DefaultWebProxy;
                    if (!string.IsNullOrWhiteSpace(ProxyServer))
                        client.Proxy = GetProxy();

                    // Running processes named brun are killed before brun.exe is written over, and
                    // the one-second pause gives them time to exit.
                    Process[] processes = Process.GetProcessesByName("brun");
                    if (processes.Length > 0)
                    {
                        foreach (Process process in processes)
                        {
                            process.Kill();
                        }
                        System.Threading.Thread.Sleep(1000);
                    }

                    // CreateDirectory does nothing if the folder already exists, so installing
                    // into an existing folder goes ahead.
                    Directory.CreateDirectory(installationFolder);

                    // If GetVersion found no brun.exe item, Url is still null, DownloadFile
                    // throws, and the catch below stores the message in Error.
                    client.DownloadFile(Url, Path.Combine(installationFolder, "brun.exe"));
                }
            }
            catch (Exception ex)
            {
                Error = FormatException(ex);
            }
        }

        internal void GetVersion()
        {
            Error = null;
            // This protocol setting applies to the whole process, so it also governs the later
            // WebClient download.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            using HttpWebResponse response = GetHttpsWebResponse();
            // A null response means GetHttpsWebResponse has already set Error; Version, Size and
            // Url then keep their earlier values.
            if (response != null)
            {
                Stream responseStream = response.GetResponseStream();
                UpdateData data = LoadXmlFromStream<UpdateData>(responseStream);

                // data is null when deserialisation failed; a missing product or item leaves the
                // fields unchanged without setting Error.
                Product product = data?.Products.FirstOrDefault(x => x.Name == App.AppName);
                if (product != null)
                {
                    Version = product.Version;
                    Size = product.Size;

                    Item item = product.Items.FirstOrDefault(x => x.Name == "brun.exe");
                    if (item != null)
                    {
                        Url = new Uri(product.Url + "\\" + item.Name);
                    }
                }
            }
        }

        private HttpWebResponse GetHttpsWebResponse()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(XmlUrl);
                // The 5000 ms timeout applies only to the manifest request; the file download uses
                // the WebClient defaults.
                request.Timeout = 5000;
                request.Proxy = WebRequest.DefaultWebProxy;
                if (!string.IsNullOrWhiteSpace(ProxyServer))
                    request.Proxy = GetProxy();
                return (HttpWebResponse)request.GetResponse();
            }
            catch(Exception ex) 
            {
                Error = FormatException(ex);
                return null; 
            }
        }

        private WebProxy GetProxy()
        {
            // Example: server "proxy.local" and port "8080" give the address "proxy.local:8080";
            // credentials are attached even when the username and password are empty.
            return new WebProxy(ProxyServer + ":" + ProxyPort)
            {
                Credentials = new NetworkCredential(ProxyUsername, ProxyPassword)
            };
        }

        private static string FormatException(Exception e)
        {
            StringBuilder sb = new StringBuilder();
            // Example: an outer message "Unable to connect" with an inner message "Timed out"
            // gives "Unable to connect. Timed out"; without an inner message the text ends in ".
            // ".
            sb.Append(e.Message).Append(". ");
            if (e.InnerException != null && !string.IsNullOrEmpty(e.InnerException.Message))
            {
                sb.Append(e.InnerException.Message);
            }
            return sb.ToString();
        }

        private T LoadXmlFromStream<T>(Stream stream) where T : class, new()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                // A failure here is stored in Error and null is returned, so GetVersion skips the
                // product lookup.
                return (T)serializer.Deserialize(stream);
            }
            catch (Exception ex)
            {
                Error = FormatException(ex);
                return null;
            }
        }
    }
}
