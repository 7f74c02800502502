// Stand-in for the outside servers that the program talks to, for local runs and tests only.
// - The settings directory service (a small working replacement): GET /ssdserver/getServerDetails?id=ID
//   answers with the server details stored for ID in ssd-servers.xml, or a non-zero responseCode.
// - The authentication server that draws the security-string images (a sign-in service, not
//   rebuilt): every other path answers with a PNG drawn for the request's username.
// Listens on http://127.0.0.1:8080/ (and localhost); prints one line per request.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace StubServer
{
    public static class StubServer
    {
        private static readonly Random random = new Random();

        public static void Main()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:8080/");
            listener.Prefixes.Add("http://localhost:8080/");
            listener.Start();
            Console.WriteLine("Stand-in server listening on http://127.0.0.1:8080/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private static void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            if (path.Equals("/ssdserver/getServerDetails", StringComparison.OrdinalIgnoreCase))
            {
                string id = request.QueryString["id"];
                Console.WriteLine(path + " id=" + id);
                Send(response, "text/xml", Encoding.UTF8.GetBytes(ServerDetails(id)));
                return;
            }

            string user = request.QueryString["username"];
            Console.WriteLine(path + " user=" + user);
            if (string.IsNullOrEmpty(user))
            {
                response.StatusCode = 400;
                response.StatusDescription = "No username";
                return;
            }

            string text;
            if (path.EndsWith("/DCIndexImage", StringComparison.OrdinalIgnoreCase))
            {
                text = "Index " + random.Next(1, 100).ToString("00");
            }
            else if (path.EndsWith("/DCMessage", StringComparison.OrdinalIgnoreCase))
            {
                text = "Security string sent to " + user;
            }
            else
            {
                // SCImage, image.asp, PINsafeISAFilter.dll or a proxied server's own path.
                var digits = new StringBuilder();
                for (int i = 0; i < 10; i++)
                {
                    digits.Append(random.Next(10));
                }
                text = digits.ToString();
            }
            Send(response, "image/png", Draw(text));
        }

        private static string ServerDetails(string id)
        {
            var data = new XmlDocument();
            data.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ssd-servers.xml"));
            var doc = new XmlDocument();
            XmlElement root = doc.CreateElement("response");
            doc.AppendChild(root);
            XmlElement code = doc.CreateElement("responseCode");
            root.AppendChild(code);
            code.InnerText = "1";
            foreach (XmlElement server in data.DocumentElement.GetElementsByTagName("server"))
            {
                if (server.GetAttribute("id") != id)
                {
                    continue;
                }
                code.InnerText = "0";
                XmlElement details = doc.CreateElement("SSDetails");
                root.AppendChild(details);
                foreach (string name in new[] { "hostname", "usingSSL", "port", "connectionType" })
                {
                    XmlElement element = doc.CreateElement(name);
                    element.InnerText = server.GetAttribute(name);
                    details.AppendChild(element);
                }
            }
            return doc.OuterXml;
        }

        private static byte[] Draw(string text)
        {
            using (var font = new Font(FontFamily.GenericMonospace, 18, FontStyle.Bold))
            using (var measure = new Bitmap(1, 1))
            using (var bitmap = new Bitmap(Math.Max(280, (int)Graphics.FromImage(measure).MeasureString(text, font).Width + 16), 60))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.White);
                graphics.DrawString(text, font, Brushes.Black, 8, 16);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        private static void Send(HttpListenerResponse response, string type, byte[] body)
        {
            response.ContentType = type;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
