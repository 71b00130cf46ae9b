using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace WixInstallBA.Tests
{
    /// <summary>
    /// An HTTP server on this machine, at the address the tests' App.config gives the
    /// prerequisite service. It answers each request with the given handler until
    /// disposed, and keeps each request's path and query with its body.
    /// </summary>
    internal sealed class LoopbackServer : IDisposable
    {
        public const string Address = "http://127.0.0.1:47391";
        private readonly HttpListener _listener = new HttpListener();

        public LoopbackServer(Action<HttpListenerContext, string> answer)
        {
            _listener.Prefixes.Add(Address + "/");
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = _listener.GetContext();
                        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        lock (Requests) Requests.Add(context.Request.Url.PathAndQuery + " " + body);
                        answer(context, body);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // Disposed: the listener stops waiting.
                }
            }) { IsBackground = true }.Start();
        }

        public List<string> Requests { get; } = new List<string>();

        public static void Reply(HttpListenerContext context, string contentType, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = contentType;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose() => _listener.Close();
    }
}
