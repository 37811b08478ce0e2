/*
 * Two xUnit test helpers. StandInFixture starts the StandInService web app on loopback with fixed
 * keys and exposes its bound address as Endpoint. AnsweringFactory is both the message handler and
 * the client factory, so every request from a client it creates goes to a test-supplied callback
 * along with a running request count.
 */
using System.Net;
using Microsoft.AspNetCore.Builder;
using ZalnoRoService;
using Xunit;

namespace Dalnonix.ZalnoRo.Client.Tests
{
    /// <summary>
    /// Runs the stand-in service from stubs/ on a free loopback port for the tests of a class.
    /// </summary>
    public sealed class StandInFixture : IAsyncLifetime
    {
        public const string AppKey = "test-app";
        public const string SecretKey = "dGXinB6cVHReQHN=";
        public const string SingleKey = "test-single";

        private WebApplication? app;

        public Uri Endpoint { get; private set; } = null!;

        public async Task InitializeAsync()
        {
            // Port 0 lets the OS pick a free port, so the real address is known only after
            // StartAsync.
            app = StandInService.Build(new[] { "--urls", "http://127.0.0.1:0", "--AppKey", AppKey, "--SecretKey", SecretKey, "--SingleKey", SingleKey });
            await app.StartAsync();
            // Endpoint stays null until InitializeAsync has run.
            Endpoint = new Uri(app.Urls.First());
        }

        public async Task DisposeAsync()
        {
            // The null-forgiving operator relies on xUnit calling InitializeAsync before
            // DisposeAsync.
            await app!.DisposeAsync();
        }
    }

    /// <summary>
    /// Hands the client an HttpClient over a handler that answers in the test's place, for
    /// statuses and time-outs the stand-in never produces.
    /// </summary>
    public sealed class AnsweringFactory : HttpMessageHandler, IHttpClientFactory
    {
        private readonly Func<int, CancellationToken, Task<HttpResponseMessage>> answer;

        public AnsweringFactory(Func<int, CancellationToken, Task<HttpResponseMessage>> answer)
        {
            this.answer = answer;
        }

        public int Requests { get; private set; }

        public HttpClient Create(Uri serviceBaseAddress, int timeoutInMilliseconds = 0)
        {
            var client = new HttpClient(this) { BaseAddress = serviceBaseAddress };
            if (timeoutInMilliseconds > 0)
            {
                // A zero or negative value leaves HttpClient's default timeout of 100 seconds in
                // place.
                client.Timeout = TimeSpan.FromMilliseconds(timeoutInMilliseconds);
            }
            return client;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Requests is incremented before the call, so the first request passes 1; a callback
            // can fail on 1 and succeed on 2.
            return answer(++Requests, cancellationToken);
        }

        public static HttpResponseMessage Respond(HttpStatusCode status, string body)
        {
            return new HttpResponseMessage(status) { Content = new StringContent(body, System.Text.Encoding.UTF8, "application/json") };
        }
    }
}
