// Stand-in for the vendor's download site and version service, for runs and tests on this machine.
// UpdateServer.exe FOLDER PREFIX serves FOLDER on PREFIX (http://127.0.0.1:PORT/) and answers
// GET /Admin/GetUpdateVersion.aspx?accId=&softV= from the releases in FOLDER/Admin/updates.json.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace UpdateServer
{
    public static class Program
    {
        static void Main(string[] args)
        {
            Start(args[0], args[1]);
            Console.WriteLine("Serving " + args[0] + " on " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string folder, string prefix)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() => { while (true) Answer(listener.GetContext(), folder); }) { IsBackground = true }.Start();
            return listener;
        }

        static void Answer(HttpListenerContext context, string folder)
        {
            try
            {
                var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                byte[] body;
                if (path == "/Admin/GetUpdateVersion.aspx")
                    body = Encoding.UTF8.GetBytes(UpdateVersions(folder, context.Request.QueryString["accId"], decimal.Parse(context.Request.QueryString["softV"])));
                else if (File.Exists(Path.Combine(folder, path.TrimStart('/'))))
                    body = File.ReadAllBytes(Path.Combine(folder, path.TrimStart('/')));
                else
                {
                    context.Response.StatusCode = 404;
                    body = new byte[0];
                }
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                context.Response.StatusCode = 500;
            }
            context.Response.Close();
        }

        static string UpdateVersions(string folder, string accId, decimal softV)
        {
            var serializer = new JavaScriptSerializer();
            var releases = serializer.Deserialize<Release[]>(File.ReadAllText(Path.Combine(folder, "Admin", "updates.json")));
            var updates = releases.Where(r => r.accId == accId && r.version > softV).Select(r => new { r.note, r.revision, r.version, r.PrDate });
            return serializer.Serialize(new { success = true, serverDate = DateTime.Now, updates });
        }

        public class Release
        {
            public string accId { get; set; }
            public decimal version { get; set; }
            public string revision { get; set; }
            public string note { get; set; }
            public DateTime PrDate { get; set; }
        }
    }
}
