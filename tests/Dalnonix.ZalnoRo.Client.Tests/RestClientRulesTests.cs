/*
 * Runs ZalnoRoClient on the HMAC keys, with its HttpClient taken from an AnsweringFactory. That
 * factory answers through a delegate given the request number and a cancellation token, and it
 * counts requests in Requests. Only the connection test uses real networking, on a port where
 * nothing listens. The status cases check each mapping done by RestClient.HandleResponse. The
 * retry case counts requests to show how many attempts follow a time-out.
 */
using System.Net;
using System.Net.Sockets;
using Dalnonix.ZalnoRo.Client.Core;
using Xunit;
using TimeoutException = Dalnonix.ZalnoRo.Client.Core.TimeoutException;

namespace Dalnonix.ZalnoRo.Client.Tests
{
    /// <summary>
    /// The rules the jobs rest on: status mapping, failed connections, retries and argument checks.
    /// </summary>
    public class RestClientRulesTests
    {
        private static readonly Uri Endpoint = new Uri("http://127.0.0.1:9/");

        /// <summary>
        /// Every client built here signs with the fixture's app key and secret and takes its
        /// HttpClient from the given factory.
        /// </summary>
        private static ZalnoRoClient Create(AnsweringFactory factory, int timeoutInMilliseconds = 0)
        {
            var options = new ZalnoRoClientOptions { ClientFactory = factory, TimeoutInMilliseconds = timeoutInMilliseconds };
            return ZalnoRoClient.Create(Endpoint, StandInFixture.AppKey, StandInFixture.SecretKey, options);
        }

        [Theory]
        [InlineData(HttpStatusCode.BadRequest, typeof(ValidationException))]
        [InlineData(HttpStatusCode.Unauthorized, typeof(NotAuthorizedException))]
        [InlineData(HttpStatusCode.Forbidden, typeof(ForbiddenException))]
        [InlineData(HttpStatusCode.NotFound, typeof(NotFoundException))]
        [InlineData(HttpStatusCode.RequestTimeout, typeof(TimeoutException))]
        [InlineData(HttpStatusCode.InternalServerError, typeof(ServiceErrorException))]
        [InlineData(HttpStatusCode.Conflict, typeof(ClientException))]
        public async Task AFailedStatusBecomesItsCoreException(HttpStatusCode status, Type expected)
        {
            var client = Create(new AnsweringFactory((_, _) => Task.FromResult(AnsweringFactory.Respond(status, "the body"))));

            // ThrowsAsync with a Type demands that exact type, and the cast requires every
            // expected type to be a ClientException or derive from it.
            var error = (ClientException)await Assert.ThrowsAsync(expected, () => client.GetAllModels());
            Assert.Equal((int)status, error.StatusCode);
            // Only the 400 and default branches of HandleResponse pass the body on; the other
            // exceptions are built without it.
            if (status == HttpStatusCode.BadRequest || status == HttpStatusCode.Conflict)
            {
                Assert.Equal("the body", error.Message);
            }
        }

        [Fact]
        public async Task AnEndpointWhereNothingListensGivesCommunicationException()
        {
            // Binding port 0 lets the OS pick a free port. Stopping the listener leaves that port
            // closed, so the connection is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var client = ZalnoRoClient.Create(new Uri($"http://127.0.0.1:{port}/"), StandInFixture.SingleKey);
            var error = await Assert.ThrowsAsync<CommunicationException>(() => client.GetAllModels());
            Assert.IsType<HttpRequestException>(error.InnerException);
        }

        [Fact]
        public async Task TimeOutsAreRetriedUpToTheGivenAttempts()
        {
            // Requests 1 and 2 wait until their token is cancelled, which the 100 ms time-out
            // does; request 3 answers with one model.
            Func<int, CancellationToken, Task<HttpResponseMessage>> hangTwice = async (request, cancellationToken) =>
            {
                if (request <= 2)
                {
                    await Task.Delay(Timeout.Infinite, cancellationToken);
                }
                return AnsweringFactory.Respond(HttpStatusCode.OK, "{\"models\":[{\"name\":\"late\"}]}");
            };

            var enough = new AnsweringFactory(hangTwice);
            // With attempts: 2, the first request and two retries make 3 requests, and the third
            // succeeds.
            Assert.Equal("late", Assert.Single(await Create(enough, 100).GetAllModels(attempts: 2)).Name);
            Assert.Equal(3, enough.Requests);

            var tooFew = new AnsweringFactory(hangTwice);
            // With attempts: 1, both requests hang, 2 are counted, and the second time-out reaches
            // the caller.
            await Assert.ThrowsAsync<TimeoutException>(() => Create(tooFew, 100).GetAllModels(attempts: 1));
            Assert.Equal(2, tooFew.Requests);
        }

        [Fact]
        public void CreateRejectsABlankKeyAndASecretThatIsNotBase64()
        {
            // A blank app key, a secret that is not base64 and an empty single key are each
            // rejected by Create itself.
            Assert.Throws<ArgumentException>(() => ZalnoRoClient.Create(Endpoint, " ", StandInFixture.SecretKey));
            Assert.Throws<ArgumentException>(() => ZalnoRoClient.Create(Endpoint, StandInFixture.AppKey, "not base64!"));
            Assert.Throws<ArgumentException>(() => ZalnoRoClient.Create(Endpoint, ""));
        }

        [Fact]
        public async Task ABlankModelFailsBeforeAnyRequest()
        {
            // The factory throws if it is ever asked, and the final count of 0 shows the blank
            // model is rejected before sending.
            var factory = new AnsweringFactory((_, _) => throw new InvalidOperationException("no request expected"));
            var client = Create(factory);
            var args = new AIArgs { Model = " ", Messages = new[] { new ChatMessage { Role = "user", Content = "hi" } } };

            await Assert.ThrowsAsync<ArgumentException>(() => client.Complete(args));
            await Assert.ThrowsAsync<ArgumentException>(() => client.Extend(args));
            await Assert.ThrowsAsync<ArgumentException>(() => client.TokensUsed(args));
            Assert.Equal(0, factory.Requests);
        }
    }
}
