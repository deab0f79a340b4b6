// Stand-in for the VCM configuration service, which serves the version configuration of a
// product. It listens on 127.0.0.1 at the port of its argument and answers a request holding the
// XML of VCMData with the file beside it that its ProductId names (LMO-WORD.xml): with an ETag of
// the file's content, 304 Not Modified when If-None-Match carries that ETag, and 404 for an
// unknown product id.
using System;
using System.IO;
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
            string productId = (string)XDocument.Load(request.InputStream).Root.Element("ProductId");
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, productId + ".xml");
            if (string.IsNullOrEmpty(productId) || productId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !File.Exists(path))
            {
                Send(response, 404, Encoding.UTF8.GetBytes("Unknown product id: " + productId));
                return;
            }

            byte[] content = File.ReadAllBytes(path);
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
