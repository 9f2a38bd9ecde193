// Stand-in for the licence and update server, which is not part of this source. It listens on the
// loopback URL it is given, refuses every licence call and never issues a licence; on the update
// path it serves the entry of update-manifest.json in its own folder, or null when there is none.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using App;

namespace LicenseServer
{
    /// <summary>
    /// Loopback HTTP stand-in for the licence and update server.
    /// </summary>
    internal static class Server
    {
        private static void Main(string[] args)
        {
            var serializer = new JavaScriptSerializer();
            var licencePaths = new List<string>();
            licencePaths.Add("/" + StringTable.ReadText69());
            licencePaths.Add("/" + StringTable.ReadText73());
            licencePaths.Add("/" + StringTable.ReadText76());
            licencePaths.Add("/" + StringTable.ReadText79());
            string manifestPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update-manifest.json");

            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Listening on " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                var answer = new Dictionary<string, object>();
                if (path == "/" + StringTable.ReadText114())
                {
                    context.Response.StatusCode = 200;
                    answer.Add(StringTable.ReadText116(), File.Exists(manifestPath) ? serializer.DeserializeObject(File.ReadAllText(manifestPath)) : null);
                }
                else if (licencePaths.Contains(path))
                {
                    context.Response.StatusCode = 403;
                    answer.Add(StringTable.ReadText97(), StringTable.ReadText98());
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                Console.WriteLine(context.Request.HttpMethod + " " + path + " -> " + context.Response.StatusCode);
                byte[] body = Encoding.UTF8.GetBytes(serializer.Serialize(answer));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
