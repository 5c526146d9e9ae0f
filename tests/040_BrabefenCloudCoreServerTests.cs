/*
 * Checks three behaviours of the cloud client. A session whose token has expired is renewed by the
 * session-aware handler before the request goes out. Bad tokens and default session ids are
 * refused with argument exceptions. FilterBuilder.And keeps all of its operands in order.
 */
using System;
using System.Linq;
using Brabefen.Cloud.Client;
using Brabefen.Cloud.Core.Server.Constants;
using Brabefen.Cloud.Core.Server.Storage;
using Brabefen.Cloud.Core.Web;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>040_BrabefenCloudCoreServer: session refresh before a request, argument checks, filter trees.</summary>
    public class BrabefenCloudCoreServerTests
    {
        [Fact]
        public void ExpiredSessionIsRefreshedBeforeTheRequestGoesOut()
        {
            // CloudStandIn is disposed at the end of the block, so the client and handler below
            // are only valid inside it.
            using (var cloud = new CloudStandIn())
            {
                var client = new AuthenticationServiceClient(CloudStandIn.ClientId, cloud.BaseUrl);
                var token = client.AuthenticateAsync(CloudStandIn.User, CloudStandIn.Password).GetAwaiter().GetResult();
                string oldToken = token.Token;
                // Moving the expiry a minute into the past makes the session manager treat the
                // token as expired, so the handler has to renew it before sending.
                token.Expiry = DateTime.UtcNow.AddMinutes(-1);

                // The handler wraps a plain RequestHandler and shares the client's SessionManager,
                // which is how it finds the session behind a request's Authorization value.
                var handler = new ClientSessionAwareRequestHandler(new RequestHandler(), client.SessionManager);
                var request = new Request(new Uri(cloud.BaseUrl, "api/v1.0/users/current")) { Authorization = oldToken };
                var response = handler.ExecuteAsync<string>(request).GetAwaiter().GetResult();

                Assert.Equal(ResponseStatus.Success, response.Status);
                // The handler writes the renewed token back into the same Request object, so its
                // Authorization no longer equals the old token.
                Assert.NotEqual(oldToken, request.Authorization);
                // A token that the session manager holds no session for is refused with
                // ArgumentOutOfRangeException, and the request is not sent.
                Assert.Throws<ArgumentOutOfRangeException>(() => handler.ExecuteAsync<string>(new Request(cloud.BaseUrl) { Authorization = "unknown" }).GetAwaiter().GetResult());
                // Guid.Empty is the default Guid value, so Remove refuses it before looking
                // anything up, and the message names the sessionId argument.
                var error = Assert.Throws<ArgumentException>(() => client.SessionManager.Remove(Guid.Empty));
                Assert.StartsWith("The argument cannot be default, argument name: 'sessionId'", error.Message);
            }
        }

        [Fact]
        public void FilterBuilderKeepsEveryOperand()
        {
            // Three operands are passed, and the test checks that none is dropped and that the
            // first child is still the first EqualFilterExpression.
            var where = FilterBuilder.And(FilterBuilder.IsEqual("Name", "a"), FilterBuilder.IsEqual("Size", 1), FilterBuilder.IsNull("Owner"));
            Assert.Equal(3, where.Children.Count());
            var equal = (EqualFilterExpression)where.Children.First();
            // An equality node holds the property name as its first child and the value as its
            // last child.
            Assert.Equal("Name", ((PropertyNameNode)equal.Children.First()).PropertyName);
            Assert.Equal("a", ((ValueNode)equal.Children.Last()).Value);
        }
    }
}
