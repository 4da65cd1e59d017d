// Stand-in for the plug-in's online licence server: listens on a loopback address and refuses
// every activate, verify and release request with 403 and {"valid":false,"error":"…"}. No key exists.
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace BelbeVan.LicenseServer
{
    public static class RefusingLicenseServer
    {
        public const string RefusalText = "Mã bản quyền không hợp lệ hoặc đã bị thu hồi.";

        /// <summary>Starts answering on http://127.0.0.1:{port}/ in the background.</summary>
        public static HttpListener Start(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(() => Serve(listener)) { IsBackground = true }.Start();
            return listener;
        }

        private static void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }

                var path = context.Request.Url?.AbsolutePath.TrimEnd('/') ?? string.Empty;
                bool known = context.Request.HttpMethod == "POST"
                    && (path.EndsWith("/api/activate") || path.EndsWith("/api/verify") || path.EndsWith("/api/release"));
                var body = Encoding.UTF8.GetBytes("{\"valid\":false,\"error\":\"" + (known ? RefusalText : "Không tìm thấy.") + "\"}");
                context.Response.StatusCode = known ? 403 : 404;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5089;
            using var listener = Start(port);
            Console.WriteLine($"Refusing licence server on http://127.0.0.1:{port}/ (Ctrl+C to stop)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
