/*
 * Tests the request layer against an in-process CloudStandIn server. One test builds a multipart
 * body whose file part is a once-readable decompressing stream and sends the same Request twice
 * through a TokenAwareRequestHandler, whose tokens come from SignInTokenProvider. It then expects
 * two stored files that both read "payload". The other test expects a plain RequestHandler to turn
 * a 401 from service discovery into Unauthorized, and a server that never answers into an Error
 * response whose ThrowOnError message reports the timeout.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Brabefen.Cloud.Client;
using Brabefen.Cloud.Core.Interfaces;
using Brabefen.Cloud.Core.Server.Constants;
using Brabefen.Cloud.Core.Server.Interfaces;
using Brabefen.Cloud.Core.Server.Interfaces.Client;
using Brabefen.Cloud.Core.Web;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>020_BrabefenCloudCoreWeb: token-aware requests with resilient stream content, and the timeout path.</summary>
    public class BrabefenCloudCoreWebTests
    {
        private class SignInTokenProvider : ITokenProvider
        {
            public AuthenticationServiceClient Client;
            public Task<IAccessToken> RetrieveTokenAsync() { return Client.AuthenticateAsync(CloudStandIn.User, CloudStandIn.Password); }
        }

        [Fact]
        public void NonSeekableStreamIsSentTwiceWithAFreshToken()
        {
            using (var cloud = new CloudStandIn())
            {
                var zipped = new MemoryStream();
                // leaveOpen is true so disposing gzip flushes the compressed footer without
                // closing zipped, and the rewind below lets the decompressor read from the start.
                using (var gzip = new GZipStream(zipped, CompressionMode.Compress, true))
                    gzip.Write(Encoding.UTF8.GetBytes("payload"), 0, 7);
                zipped.Position = 0;
                var body = new MultipartFormDataContent();
                // A decompressing GZipStream cannot seek, so this body cannot be rewound by
                // position. The test still expects both sends of the same Request to deliver the
                // whole payload.
                body.Add(new StreamContent(new GZipStream(zipped, CompressionMode.Decompress)), "file", "p.txt");
                var request = new Request(new Uri(cloud.BaseUrl, "api/v1.1/fileupload")) { Method = HttpMethod.Post, Content = body };

                var handler = new TokenAwareRequestHandler(new SignInTokenProvider { Client = new AuthenticationServiceClient(CloudStandIn.ClientId, cloud.BaseUrl) });
                for (int attempt = 0; attempt < 2; attempt++)
                {
                    var response = handler.ExecuteAsync<string>(request).GetAwaiter().GetResult();
                    // ContentString is the failure message, so a failed attempt shows the server's
                    // reply.
                    Assert.True(response.Status == ResponseStatus.Success, response.ContentString);
                }
                // Two stored files, one per attempt, each holding the decompressed text "payload".
                Assert.Equal(new[] { "payload", "payload" }, cloud.Service.Files.Select(f => Encoding.UTF8.GetString(f.Content)));
            }
        }

        [Fact]
        public void UnauthorizedAndTimeoutComeBackAsErrorResponses()
        {
            using (var cloud = new CloudStandIn())
            {
                // No token provider is involved, so service discovery must come back as an
                // Unauthorized response rather than an exception.
                var response = new RequestHandler().ExecuteAsync<string>(new Request(new Uri(cloud.BaseUrl, "api/service-discovery"))).GetAwaiter().GetResult();
                Assert.Equal(ResponseStatus.Unauthorized, response.Status);
            }

            // Port 0 lets the OS pick a free port. Connections can reach this listener, but it
            // never accepts or answers, so the request below waits until its 300 ms Timeout.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                var request = new Request(new Uri("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/token")) { Timeout = TimeSpan.FromMilliseconds(300) };
                var response = new RequestHandler().ExecuteAsync<string>(request).GetAwaiter().GetResult();
                Assert.Equal(ResponseStatus.Error, response.Status);
                var error = Assert.Throws<ResponseException<string>>(() => response.ThrowOnError());
                // The 300 ms Timeout shows up in the message as 0.3 seconds.
                Assert.Contains("timed out after 0.3 seconds", error.Message);
            }
            finally
            {
                // Stopped in finally so the port is released even when an assert fails.
                silent.Stop();
            }
        }
    }
}
