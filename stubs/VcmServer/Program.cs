// Stand-in for the VCM configuration service, which serves the version configuration of a
// product. It listens on 127.0.0.1 at the port of its argument and answers a request holding the
// XML of VCMData with the file beside it that its ProductId names (LMO-WORD.xml), 404 for an
// unknown product id. It sets versionupdate's status to 1 when the request's BuildVersion is at
// or above the file's latestbuild, else 2, and makes the download addresses absolute against its
// own address. The ETag is that of the answer; If-None-Match carrying it gives 304 Not Modified.
// A GET under /downloads/ answers with the file of that name from the downloads folder beside it
// (placeholder installers), 404 for a name it doesn't hold.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Telbeno.Lmo.Stubs.VcmServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("VCM stand-in listening on http://127.0.0.1:{0}/", args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception exception)
                {
                    Send(context.Response, 400, Encoding.UTF8.GetBytes(exception.Message));
                }

                context.Response.Close();
            }
        }

        private static void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (request.HttpMethod == "GET" && request.Url.AbsolutePath.StartsWith("/downloads/", StringComparison.Ordinal))
            {
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "downloads", Path.GetFileName(request.Url.AbsolutePath));
                if (File.Exists(file))
                {
                    Send(response, 200, File.ReadAllBytes(file));
                }
                else
                {
                    Send(response, 404, Encoding.UTF8.GetBytes("No such file: " + Path.GetFileName(file)));
                }

                return;
            }

            XElement vcmData = XDocument.Load(request.InputStream).Root;
            string productId = (string)vcmData.Element("ProductId");
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, productId + ".xml");
            if (string.IsNullOrEmpty(productId) || productId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !File.Exists(path))
            {
                Send(response, 404, Encoding.UTF8.GetBytes("Unknown product id: " + productId));
                return;
            }

            XDocument document = XDocument.Load(path);
            XElement versionUpdate = document.Root.Element("versionupdate");
            bool latest = new Version((string)vcmData.Element("BuildVersion")) >= new Version((string)versionUpdate.Attribute("latestbuild"));
            versionUpdate.SetAttributeValue("status", latest ? 1 : 2);
            foreach (XElement address in document.Descendants().Where(element => element.Name.LocalName.StartsWith("download", StringComparison.Ordinal) && element.Name.LocalName.EndsWith("Url", StringComparison.Ordinal)))
            {
                address.Value = new Uri(request.Url, address.Value).ToString();
            }

            byte[] content = Encoding.UTF8.GetBytes(document.ToString());
            string eTag;
            using (SHA256 sha = SHA256.Create())
            {
                eTag = "\"" + BitConverter.ToString(sha.ComputeHash(content)).Replace("-", string.Empty) + "\"";
            }

            response.AddHeader("ETag", eTag);
            if (request.Headers["If-None-Match"] == eTag)
            {
                Send(response, 304, new byte[0]);
                return;
            }

            response.ContentType = "text/xml; charset=utf-8";
            Send(response, 200, content);
        }

        private static void Send(HttpListenerResponse response, int status, byte[] body)
        {
            response.StatusCode = status;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
