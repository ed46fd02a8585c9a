/*
 * Runs a loopback HTTP proxy for the life of one instance. The constructor starts the listener,
 * points the default proxy, https_proxy and PATH at it, and starts a background accept loop. Each
 * connection has its CONNECT head read and its requested host ignored, then is spliced onto the
 * backend fixture's host and port. Dispose stops the listener, which ends the accept loop, and
 * restores the saved proxy and PATH.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace AiAssistantLite.Tests
{
    /// <summary>
    /// Lets MSAL and the browser stand-in (stubs/cmd) reach login.microsoftonline.com, which the
    /// server stand-in answers, without touching the hosts file: a proxy on the loopback that
    /// tunnels every CONNECT to the stand-in's port, set for this process and, through
    /// https_proxy, for the browser stand-in, with stubs/ first on PATH.
    /// </summary>
    internal sealed class SignInHostTunnel : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, which is read back from LocalEndpoint once
        /// the listener has started.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Field initialisers run before the constructor body, so these capture the settings before
        /// it replaces them.
        /// </summary>
        private readonly IWebProxy previousProxy = WebRequest.DefaultWebProxy;
        private readonly string previousPath = Environment.GetEnvironmentVariable("PATH");

        internal SignInHostTunnel()
        {
            listener.Start();
            string proxy = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            // The second argument bypasses the proxy for local addresses, so only requests to
            // remote hosts go through the tunnel.
            WebRequest.DefaultWebProxy = new WebProxy(proxy, true);
            Environment.SetEnvironmentVariable("https_proxy", proxy);
            // Single throws if the assembly lacks the StubsDirectory metadata or carries it twice.
            string stubs = typeof(SignInHostTunnel).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .Single(attribute => attribute.Key == "StubsDirectory").Value;
            Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(stubs) + Path.PathSeparator + previousPath);
            Task.Run(AcceptAsync);
        }

        private async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    // After Stop the pending accept throws, and returning here is how the loop
                    // ends.
                    return;
                }

                // Not awaited, so the loop goes straight back to accepting while this tunnel runs.
                _ = TunnelAsync(client);
            }
        }

        private static async Task TunnelAsync(TcpClient client)
        {
            Uri backend = new Uri(BackendFixture.BaseUrl);
            using (client)
            using (TcpClient server = new TcpClient())
            {
                NetworkStream clientStream = client.GetStream();
                StringBuilder head = new StringBuilder();
                byte[] one = new byte[1];
                // Reading one byte at a time stops exactly at the blank line that ends the request
                // head, so no bytes meant for the backend are consumed. The loop also ends if the
                // client closes first.
                while (!head.ToString().EndsWith("\r\n\r\n") && await clientStream.ReadAsync(one, 0, 1) == 1)
                {
                    head.Append((char)one[0]);
                }

                await server.ConnectAsync(backend.Host, backend.Port);
                byte[] established = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                await clientStream.WriteAsync(established, 0, established.Length);
                NetworkStream serverStream = server.GetStream();
                // WhenAny completes when either direction ends. Leaving the using blocks then
                // closes both sockets, which stops the other copy.
                await Task.WhenAny(clientStream.CopyToAsync(serverStream), serverStream.CopyToAsync(clientStream));
            }
        }

        public void Dispose()
        {
            listener.Stop();
            WebRequest.DefaultWebProxy = previousProxy;
            Environment.SetEnvironmentVariable("https_proxy", null);
            Environment.SetEnvironmentVariable("PATH", previousPath);
        }
    }
}
