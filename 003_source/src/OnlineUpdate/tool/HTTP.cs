using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace OnlineUpdate.tool
{
    public class HTTP
    {
        public event EventHandler<HTTPEventArgs> TransferProgressChanged;

        public string downloadString(string url, NameValueCollection parameters)
        {
            return Encoding.UTF8.GetString(downloadData(url, parameters));
        }

        // posts the parameters as a form and reads the reply, reporting the progress after each block;
        // a handler that sets Cancel stops the transfer with an OperationCanceledException
        public byte[] downloadData(string url, NameValueCollection parameters)
        {
            StringBuilder form = new StringBuilder();
            foreach (string key in parameters.AllKeys)
            {
                if (form.Length > 0)
                    form.Append('&');
                form.Append(Uri.EscapeDataString(key)).Append('=').Append(Uri.EscapeDataString(parameters[key] ?? ""));
            }
            byte[] body = Encoding.ASCII.GetBytes(form.ToString());

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = body.Length;
            using (Stream output = request.GetRequestStream())
            {
                output.Write(body, 0, body.Length);
            }

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream input = response.GetResponseStream())
            {
                MemoryStream data = new MemoryStream();
                byte[] buffer = new byte[8192];
                int count;
                while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    data.Write(buffer, 0, count);
                    HTTPEventArgs args = new HTTPEventArgs(data.Length, response.ContentLength);
                    if (TransferProgressChanged != null)
                        TransferProgressChanged(this, args);
                    if (args.Cancel)
                    {
                        request.Abort(); // drops the connection: closing the reply alone may read it to its end
                        throw new OperationCanceledException("Transfer canceled: " + url);
                    }
                }
                return data.ToArray();
            }
        }
    }
}
