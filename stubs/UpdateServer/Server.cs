// Stand-in for the online update server (ApplicationDefaults.UPDATE_URL), which cannot be had:
// a small HTTP server on this machine (localhost) that answers the scripts OnlineUpdate.UpdateManager calls,
// computing every reply from a folder of files:
//   Packages.ini                  package definition (package.php; its MD5 is state.php's packages=)
//   News.<lang>.txt               news (news.php; the first _ENTRY_ of News.deutsch.txt is state.php's news=)
//   <P>/<P>_<timestamp>.zip       the updates of package P (list.php, download.php)
//   OnlineUpdater.version         the updater version offered (state.php's version=; without it 0, no new installer)
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace UpdateServer
{
    public class Server : IDisposable
    {
        private HttpListener listener;
        private readonly Thread thread;

        public string Folder { get; private set; }

        // base URL, ending in '/'
        public string URL { get; private set; }

        public Server(string folder, int port = 0)
        {
            Folder = folder;
            for (int attempt = 0; ; attempt++)
            {
                int p = (port != 0) ? port : freePort();
                // localhost, not 127.0.0.1: on Windows, HTTP.sys lets a user who is no administrator listen only there
                URL = "http://localhost:" + p + "/";
                listener = new HttpListener();
                listener.Prefixes.Add(URL);
                try
                {
                    listener.Start();
                    break;
                }
                catch (Exception) when (port == 0 && attempt < 5)
                {
                    // the free port was taken meanwhile (HttpListenerException, under Mono SocketException): try another
                }
            }
            thread = new Thread(serve) { IsBackground = true, Name = "UpdateServer" };
            thread.Start();
        }

        private static int freePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            listener.Close();
            thread.Join(5000);
        }

        private void serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                try
                {
                    byte[] reply = answer(context.Request.Url.AbsolutePath.Trim('/'), readParameters(context.Request));
                    if (reply == null)
                        context.Response.StatusCode = 404;
                    else
                        context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                }
                catch (Exception e)
                {
                    // no reply, or the client went away (a canceled download): the connection is dropped
                    Console.Error.WriteLine(e);
                    context.Response.Abort();
                }
            }
        }

        // query string and posted form together
        private static NameValueCollection readParameters(HttpListenerRequest request)
        {
            NameValueCollection parameters = new NameValueCollection(request.QueryString);
            string form = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            foreach (string pair in form.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split(new char[] { '=' }, 2);
                parameters[unescape(kv[0])] = (kv.Length > 1) ? unescape(kv[1]) : "";
            }
            return parameters;
        }

        private static string unescape(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        private byte[] answer(string script, NameValueCollection parameters)
        {
            switch (script)
            {
                case "state.php":
                    return text("[updateserver]\nversion=" + updaterVersion() + "\nnews=" + newsTimestamp()
                        + "\npackages=" + md5(Path.Combine(Folder, "Packages.ini")) + "\n");
                case "list.php":
                    string package = parameters["package"];
                    if (package != null)
                        return text("[" + package + "]\nfiles=" + string.Join(",", updates(package)) + "\n");
                    StringBuilder list = new StringBuilder("[packages]\n");
                    foreach (string dir in Directory.GetDirectories(Folder))
                    {
                        List<long> stamps = updates(Path.GetFileName(dir));
                        if (stamps.Count > 0)
                            list.Append(Path.GetFileName(dir)).Append('=').Append(stamps.Max()).Append('\n');
                    }
                    return text(list.ToString());
                case "package.php":
                    return read("Packages.ini");
                case "news.php":
                    return read("News." + parameters["lang"] + ".txt");
                case "download.php":
                    return read(parameters["file"]);
            }
            return null;
        }

        // the timestamps of <P>/<P>_<timestamp>.zip, oldest first
        private List<long> updates(string package)
        {
            List<long> stamps = new List<long>();
            string dir = Path.Combine(Folder, package);
            if (Directory.Exists(dir))
            {
                foreach (string file in Directory.GetFiles(dir, package + "_*.zip"))
                {
                    long stamp;
                    if (long.TryParse(Path.GetFileNameWithoutExtension(file).Substring(package.Length + 1), out stamp))
                        stamps.Add(stamp);
                }
            }
            stamps.Sort();
            return stamps;
        }

        private string updaterVersion()
        {
            string file = Path.Combine(Folder, "OnlineUpdater.version");
            return File.Exists(file) ? File.ReadAllText(file).Trim() : "0";
        }

        private string newsTimestamp()
        {
            string file = Path.Combine(Folder, "News.deutsch.txt");
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
                {
                    if (line.StartsWith("_ENTRY_:"))
                        return line.Substring("_ENTRY_:".Length, 12);
                }
            }
            return "-1";
        }

        private static string md5(string file)
        {
            if (!File.Exists(file))
                return "";
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file))).Replace("-", "").ToLowerInvariant();
            }
        }

        private byte[] read(string file)
        {
            string path = Path.Combine(Folder, file ?? "");
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        private static byte[] text(string s)
        {
            return Encoding.UTF8.GetBytes(s);
        }
    }
}
