// Stand-in for the vendor's licence server: a small HTTP server on 127.0.0.1 that refuses every
// request (403 with success false), so no licence or trial is ever granted.
// Usage: LicenseServer.exe [port]   (default 8091; stops with Ctrl+C or when killed)
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace LicenseServer
{
    public static class Program
    {
        public static HttpListener Start(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() => Serve(listener)) { IsBackground = true }.Start();
            return listener;
        }

        private static void Serve(HttpListener listener)
        {
            byte[] refusal = Encoding.UTF8.GetBytes("{\"success\": false, \"data\": {\"message\": \"Request refused.\"}}");
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Console.WriteLine("refused: " + context.Request.HttpMethod + " " + context.Request.RawUrl);
                context.Response.StatusCode = 403;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(refusal, 0, refusal.Length);
                context.Response.Close();
            }
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8091;
            Start(port);
            Console.WriteLine("Licence server stand-in on http://127.0.0.1:" + port + "/ refuses every request.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
