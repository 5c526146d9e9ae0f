/*
 * Runs an in-process CloudService on a free loopback port chosen at construction. It seeds one
 * user and one application key and stops the service on Dispose. Tests sign in with the public
 * constants and point their clients at BaseUrl.
 */
using System;
using System.Net;
using System.Net.Sockets;
using BrabefenCloudService;

namespace Belvovan.Tests
{
    /// <summary>The cloud service stand-in on a free 127.0.0.1 port, with one user and one API key.</summary>
    internal sealed class CloudStandIn : IDisposable
    {
        public const string User = "alice", Password = "s3cret", ApiKey = "key-1", ClientId = "cp-client";
        public readonly CloudService Service;
        public readonly Uri BaseUrl;
        public readonly Guid UserId;

        public CloudStandIn()
        {
            BaseUrl = new Uri("http://127.0.0.1:" + FreePort() + "/");
            Service = new CloudService(BaseUrl.ToString());
            UserId = Service.AddUser(User, Password);
            Service.AddApplication(ApiKey, "Content Analysis", "Brabefen");
            Service.Start();
        }

        public static int FreePort()
        {
            // Port 0 asks the OS for any free port. The listener is stopped again so that
            // CloudService can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose() { Service.Dispose(); }
    }
}
