// Stand-in for the app's REST back-end: listens on 127.0.0.1 and answers the app's calls from its
// own state (whether the signed-in account is a driver, the locations received) and serves the
// payment and sign-in pages.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace StandIn
{
    public sealed class Backend : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public Backend()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Address = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _listener.Prefixes.Add(Address);
            _listener.Start();
            Task.Run(Serve);
        }

        public string Address { get; }
        public bool IsDriver { get; set; }
        public List<JObject> Locations { get; } = new List<JObject>();

        public void Dispose() => _listener.Close();

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Handle(context);
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.ToLowerInvariant();
            string body = null, type = "application/json";
            if (path == "/api/account/isdriver")
            {
                body = JsonConvert.SerializeObject(IsDriver);
            }
            else if (path == "/api/driver/location" && context.Request.HttpMethod == "POST")
            {
                var location = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                lock (Locations)
                {
                    Locations.Add(location);
                }
                Phone.Print($"backend: location {location.ToString(Formatting.None)}");
                body = "{}";
            }
            else if (path.EndsWith("/payment/realex.aspx") || path.Contains("appsignin"))
            {
                var title = path.Contains("appsignin") ? "Sign in" : "Payment";
                body = $"<html><body><h1>{title}</h1><form method=\"post\"><input name=\"user\"/><button>{title}</button></form></body></html>";
                type = "text/html";
            }
            context.Response.StatusCode = body == null ? 404 : 200;
            context.Response.ContentType = type;
            var bytes = Encoding.UTF8.GetBytes(body ?? "");
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }
    }
}
