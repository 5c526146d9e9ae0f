/*
 * Drives the Brabefen cloud client against a CloudStandIn server that each test opens in a using
 * block and disposes at its end, so no server state passes from one test to the next. Most tests
 * sign in with CloudStandIn's fixed client id, user and password. They then check both what the
 * client returns and what the server's Service recorded, such as uploaded Files and added users.
 * The async calls are awaited with GetAwaiter().GetResult(), which rethrows the original exception
 * rather than an AggregateException, so Assert.Throws can match ResponseException<string> and
 * InvalidOperationException directly.
 */
using System;
using System.Linq;
using System.Text;
using Brabefen.Cloud.Client;
using Brabefen.Cloud.Core.Server.Interfaces;
using Brabefen.CloudHelper;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>039_Brabefen: sign-in and refresh, service discovery, API key and users, SendFile, BatchUpload.</summary>
    public class BrabefenCloudClientTests
    {
        [Fact]
        public void TokenThenRefreshAndARefreshTokenIsGoodOnce()
        {
            using (var cloud = new CloudStandIn())
            {
                // The factory's client is used here and the constructor elsewhere; both take the
                // client id and the server's base URL.
                var client = AuthenticationServiceFactory.CreateClient(CloudStandIn.ClientId, cloud.BaseUrl);
                var token = client.AuthenticateAsync(CloudStandIn.User, CloudStandIn.Password).GetAwaiter().GetResult();
                Assert.False(token.IsExpired());
                // Refreshing with the sign-in's refresh token must give a new access token, and
                // that token must replace the one the client's SessionManager keeps under its
                // SessionId.
                var renewed = client.RefreshAsync(token.RefreshToken).GetAwaiter().GetResult();
                Assert.NotEqual(token.Token, renewed.Token);
                Assert.Equal(renewed.Token, client.SessionManager.Get(client.SessionId).Token);

                // A refresh token already spent is refused: the reply's status is 401 and its
                // message carries the OAuth error code invalid_grant.
                var reused = Assert.Throws<ResponseException<string>>(() => client.RefreshAsync(token.RefreshToken).GetAwaiter().GetResult());
                Assert.Equal(System.Net.HttpStatusCode.Unauthorized, reused.Response.StatusCode);
                Assert.Contains("invalid_grant", reused.Message);
                // ThrowsAny accepts ResponseException<string> or any subclass of it, since for a
                // wrong password only the failure is checked, not its status.
                Assert.ThrowsAny<ResponseException<string>>(() => client.AuthenticateAsync(CloudStandIn.User, "wrong").GetAwaiter().GetResult());
            }
        }

        [Fact]
        public void DiscoveryApiKeyAndUsersNeedASignIn()
        {
            using (var cloud = new CloudStandIn())
            {
                var client = new AuthenticationServiceClient(CloudStandIn.ClientId, cloud.BaseUrl);
                // Before AuthenticateAsync the client has no session, and discovery is expected to
                // fail with InvalidOperationException rather than with an HTTP reply error.
                Assert.Throws<InvalidOperationException>(() => client.DiscoverServicesAsync().GetAwaiter().GetResult());
                client.AuthenticateAsync(CloudStandIn.User, CloudStandIn.Password).GetAwaiter().GetResult();

                var services = client.DiscoverServicesAsync().GetAwaiter().GetResult();
                // CloudStandIn gives its own base URL as the address of the FileUpload service.
                Assert.Equal(cloud.BaseUrl, services["FileUpload"].Url);
                Assert.Equal("Content Analysis", client.GetAppFromApiKeyAsync(CloudStandIn.ApiKey).GetAwaiter().GetResult().Name);
                // An API key the server does not know gives null, not an exception.
                Assert.Null(client.GetAppFromApiKeyAsync("unknown-key").GetAwaiter().GetResult());
                // cloud.UserId is the id of CloudStandIn.User, so looking it up must return that
                // name.
                Assert.Equal(CloudStandIn.User, client.GetUserAsync(cloud.UserId).GetAwaiter().GetResult().userName);
                Assert.Equal(cloud.UserId, client.GetUserContextAsync().GetAwaiter().GetResult().UserId);
            }
        }

        [Fact]
        public void SendFileUploadsTheBytesWithTheirParameters()
        {
            using (var cloud = new CloudStandIn())
            {
                // GetToken takes the base URL as a string and returns the access token text that
                // SendFile and BatchUpload then pass with each send.
                var token = new CloudAuthenticate().GetToken(CloudStandIn.ClientId, CloudStandIn.User, CloudStandIn.Password, cloud.BaseUrl.ToString());
                var send = new SendFile();
                send.PrepareSingleFileTransfer(Encoding.UTF8.GetBytes("SSN 078-05-1120"));
                send.AddParametertoSingleFile("FileName", "a.txt");
                // The event name is stored on the server as the file's Workflow parameter, as
                // checked below.
                send.AddEventtoSingleFile("ContentAnalysis");

                Assert.Contains("submitted to Workflow Queue", send.SendSingleFile(cloud.BaseUrl.ToString(), token));
                // Single() also fails if the send stored more or fewer than one file.
                var stored = cloud.Service.Files.Single();
                Assert.Equal("SSN 078-05-1120", Encoding.UTF8.GetString(stored.Content));
                Assert.Equal("ContentAnalysis", stored.Parameters["Workflow"]);
                // The CorrelationID that SendFile carries travels with the upload and is stored as
                // its text form.
                Assert.Equal(send.CorrelationID.ToString(), stored.CorrelationId);

                // A bad token does not throw; SendSingleFile returns reply text containing
                // "denied".
                Assert.Contains("denied", send.SendSingleFile(cloud.BaseUrl.ToString(), "not-a-token"));
            }
        }

        [Fact]
        public void BatchUploadZipsTheFilesWithTheirManifest()
        {
            using (var cloud = new CloudStandIn())
            {
                var token = new CloudAuthenticate().GetToken(CloudStandIn.ClientId, CloudStandIn.User, CloudStandIn.Password, cloud.BaseUrl.ToString());
                var batch = new BatchUpload();
                foreach (var name in new[] { "a.txt", "b.txt" })
                {
                    var file = new SendFile();
                    file.PrepareSingleFileTransfer(Encoding.UTF8.GetBytes("content of " + name));
                    file.AddParametertoSingleFile("FileName", name);
                    // Each SendFile gets its content and FileName before it is added to the batch.
                    batch.AddFiletoBatch(file);
                }

                Assert.Contains("All files are submitted to Workflow Queue", batch.SendFileBatch(cloud.BaseUrl.ToString(), token));
                Assert.Equal(2, cloud.Service.Files.Count);
                // Every file of one SendFileBatch call shares a single BatchId, and it is not
                // Guid.Empty.
                Assert.NotEqual(Guid.Empty, cloud.Service.Files.Select(f => f.BatchId).Distinct().Single());
                foreach (var stored in cloud.Service.Files)
                {
                    // Content was built as "content of " plus the name, so each stored file's
                    // content must match its own FileName parameter.
                    Assert.Equal("content of " + stored.Parameters["FileName"], Encoding.UTF8.GetString(stored.Content));
                    Assert.True(stored.Parameters.ContainsKey("BatchFileName"));
                }
                // Sent again, as after a failed upload, each file goes once more under a new BatchFileName.
                Assert.Contains("All files are submitted to Workflow Queue", batch.SendFileBatch(cloud.BaseUrl.ToString(), token));
                // Two files sent twice give four stored entries, each with a BatchFileName of its
                // own: 2 × 2 = 4 distinct values.
                Assert.Equal(4, cloud.Service.Files.Select(f => f.Parameters["BatchFileName"]).Distinct().Count());
            }
        }

        [Fact]
        public void EachSignedInUserGetsTheirOwnUserAndContext()
        {
            using (var cloud = new CloudStandIn())
            {
                // AddUser registers a second account on the same server and returns its id.
                Guid bob = cloud.Service.AddUser("bob", "pw2");
                var alice = new AuthenticationServiceClient(CloudStandIn.ClientId, cloud.BaseUrl);
                alice.AuthenticateAsync(CloudStandIn.User, CloudStandIn.Password).GetAwaiter().GetResult();
                Assert.Equal(cloud.UserId, alice.GetUserContextAsync().GetAwaiter().GetResult().UserId);
                Assert.Equal(CloudStandIn.User, alice.GetCurrentUserAsync().GetAwaiter().GetResult().userName);

                // A second client instance keeps its own session, so signing it in as the added
                // account must not change the first client's answers.
                var other = new AuthenticationServiceClient(CloudStandIn.ClientId, cloud.BaseUrl);
                other.AuthenticateAsync("bob", "pw2").GetAwaiter().GetResult();
                Assert.Equal(bob, other.GetUserContextAsync().GetAwaiter().GetResult().UserId);
                Assert.Equal("bob", other.GetCurrentUserAsync().GetAwaiter().GetResult().userName);
            }
        }

        [Fact]
        public void RefreshWithATokenFromAnotherClientStartsThisClientsSession()
        {
            using (var cloud = new CloudStandIn())
            {
                var token = new AuthenticationServiceClient(CloudStandIn.ClientId, cloud.BaseUrl)
                    .AuthenticateAsync(CloudStandIn.User, CloudStandIn.Password).GetAwaiter().GetResult();
                // This client has never signed in; the refresh alone must give it a non-empty
                // SessionId and keep the renewed token under it.
                var client = new AuthenticationServiceClient(CloudStandIn.ClientId, cloud.BaseUrl);
                var renewed = client.RefreshAsync(token.RefreshToken).GetAwaiter().GetResult();
                Assert.NotEqual(Guid.Empty, client.SessionId);
                Assert.Equal(renewed.Token, client.SessionManager.Get(client.SessionId).Token);
            }
        }

        [Fact]
        public void PrettyPrintedTokenReplyGivesItsTokens()
        {
            // JSON with newlines and two-space indentation, as a pretty-printing server returns
            // it; both tokens must still be read from it.
            var token = new OAuthResponse("{\n  \"access_token\": \"abc\",\n  \"refresh_token\": \"r1\"\n}\n");
            Assert.Equal(new[] { "abc", "r1" }, new[] { token.Token, token.RefreshToken });
        }
    }
}
