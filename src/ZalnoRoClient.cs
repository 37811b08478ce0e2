/*
 * Entry point for an AI service. The Create methods build a chain of HTTP client factory, REST
 * client and an authentication wrapper (HMAC with app and secret keys, or a single key), and each
 * public call sends one JSON request through that chain. Public methods run a private worker
 * inside a Polly policy that retries only on the library's own TimeoutException from the Core
 * namespace, not System.TimeoutException. Summaries are jobs: the first call starts one, and the
 * client then polls its status once a second until it reports Success or Failed.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using Dalnonix.ZalnoRo.Client.Core;
using Polly;
using System.Linq;
using Dalnonix.ZalnoRo.Client.Core.Summary;
using Dalnonix.ZalnoRo.Client.Core.Embed;
using Dalnonix.ZalnoRo.Client.Hmac;
using Dalnonix.ZalnoRo.Client.SingleKeyAuth;
using TimeoutException = Dalnonix.ZalnoRo.Client.Core.TimeoutException;

namespace Dalnonix.ZalnoRo.Client
{
    public class ZalnoRoClient
    {
        /// <summary>
        /// Authenticated REST client that every request goes through. It is set once by the private
        /// constructor, so instances come only from the Create methods.
        /// </summary>
        internal readonly IRestClient client;
        private ZalnoRoClient(IRestClient client)
        {
            this.client = client;
        }
        /// <summary>
        /// Options can replace the HTTP client factory, the HMAC wrapper factory and the timeout
        /// one at a time, and anything left null falls back to a default. Only the default HTTP
        /// factory path checks that both keys are non-blank.
        /// </summary>
        public static ZalnoRoClient Create(Uri endpoint, string appKey, string secretKey, ZalnoRoClientOptions options=null)
        {
            var factory = options?.ClientFactory ?? CreateHttpClientFactory(appKey, secretKey);
            var hmacClientFactory = options?.HmacClientFactory ?? CreateHmacClientFactory(appKey, secretKey);
            var timeout = options?.TimeoutInMilliseconds ?? 0;

            var restClient = new RestClient(factory, endpoint, timeout);
            return new ZalnoRoClient(hmacClientFactory.Create(restClient));
        }

        public static ZalnoRoClient Create(Uri endpoint, string singleKey, ZalnoRoClientOptions options=null)
        {
            // The single key fills the cache key's application-key slot and the literal "none"
            // fills the secret slot, so the non-blank check passes and clients are still cached
            // per endpoint and key.
            var factory = options?.ClientFactory ?? CreateHttpClientFactory(singleKey, "none");
            var singleKeyClientFactory = options?.SingleKeyClientFactory ?? CreateSingleKeyClientFactory(singleKey);
            var timeout = options?.TimeoutInMilliseconds ?? 0;

            var restClient = new RestClient(factory, endpoint, timeout);
            return new ZalnoRoClient(singleKeyClientFactory.Create(restClient));
        }

        public async Task<Model> GetModel(string model, int attempts = 0)
        {
            // Downloads the full model list and returns the first model whose Name matches by
            // ordinal comparison ignoring case, so "Alpha" matches "ALPHA"; it returns null when
            // none match.
            var allModels = await GetAllModels(attempts);
            return allModels.FirstOrDefault(m => m.Name.Equals(model, StringComparison.OrdinalIgnoreCase));
        }

        public async Task<IEnumerable<Model>> GetAllModels(int attempts = 0)
        {
            // RetryAsync counts retries, not total tries: attempts = 0 sends once and attempts = 2
            // sends at most three times. Any exception other than the Core TimeoutException
            // propagates at once.
            return await Policy.Handle<TimeoutException>()
                                       .RetryAsync(attempts)
                                       .ExecuteAsync(_getAllModels);
        }

        /// <summary>
        /// Expects a JSON object with a "models" property, and the indexer throws
        /// KeyNotFoundException if it is absent. The request and response are disposed only after
        /// the body has been deserialized.
        /// </summary>
        private async Task<IEnumerable<Model>> _getAllModels()
        {
            Dictionary<string, IEnumerable<Model>> result;
            using (var requestMessage = new HttpRequestMessage(HttpMethod.Get, $"/ai/api/models"))
            {
                using (var responseMessage = await client.SendAsync(requestMessage).ConfigureAwait(false))
                {
                    result = await client.HandleResponse<Dictionary<String, IEnumerable<Model>>>(responseMessage).ConfigureAwait(false);
                }
            }
            return result["models"];
        }

        public async Task<ChatMessage> Complete(AIArgs args, int attempts = 0)
        {
            // Each retry calls _complete again, which builds a fresh HttpRequestMessage; this
            // matters because a request message cannot be sent twice.
            return await Policy.Handle<TimeoutException>()
                                       .RetryAsync(attempts)
                                       .ExecuteAsync(() => _complete(args));
        }
        private async Task<ChatMessage> _complete(AIArgs args) 
        {
            // This check sits inside the retried worker, so a blank model throws ArgumentException
            // before any request is sent, and it is not retried because the policy handles only
            // TimeoutException.
            if(string.IsNullOrWhiteSpace(args.Model))
            {
                throw new ArgumentException("A model name must be supplied.", nameof(args.Model));
            }
            AIResponse result;
            using (var requestMessage = new HttpRequestMessage(HttpMethod.Post, $"/ai/api/complete"))
            {
                requestMessage.Content = new ObjectContent<AIArgs>(args, new JsonMediaTypeFormatter());
                using (var responseMessage = await client.SendAsync(requestMessage).ConfigureAwait(false))
                {
                    result = await client.HandleResponse<AIResponse>(responseMessage).ConfigureAwait(false);
                }
            }
            // Returns only the completion message and drops the rest of the AIResponse.
            return result.Completion;
        }
        public async Task<IEnumerable<ChatMessage>> Extend(AIArgs args, int attempts = 0, bool includePrompts = false)
        {
            // Works like Complete but returns a sequence: either just the completion, or the
            // prompts followed by it when includePrompts is set.
            return await Policy.Handle<TimeoutException>()
                                       .RetryAsync(attempts)
                                       .ExecuteAsync(() => _extend(args, includePrompts));
        }
        private async Task<IEnumerable<ChatMessage>> _extend(AIArgs args, bool includePrompts = false) 
        {
            if(string.IsNullOrWhiteSpace(args.Model))
            {
                throw new ArgumentException("A model name must be supplied.", nameof(args.Model));
            }
            AIResponse result;
            IEnumerable<ChatMessage> messages;
            using (var requestMessage = new HttpRequestMessage(HttpMethod.Post, $"/ai/api/complete"))
            {
                requestMessage.Content = new ObjectContent<AIArgs>(args, new JsonMediaTypeFormatter());
                using (var responseMessage = await client.SendAsync(requestMessage).ConfigureAwait(false))
                {
                    result = await client.HandleResponse<AIResponse>(responseMessage).ConfigureAwait(false);
                    // With includePrompts the completion follows the prompts, extending the
                    // conversation. Append is lazy, so later changes to args.Messages show up when
                    // the result is enumerated.
                    if(includePrompts) 
                    {
                        messages = args.Messages.Append(result.Completion);
                    }
                    else 
                    {
                        // Without includePrompts, the result is a one-element array holding only
                        // the completion.
                        messages = new ChatMessage[] { result.Completion };
                    }
                }
            }
            return messages;
        }

        public async Task<int> TokensUsed(AIArgs args, int attempts = 0)
        {
            return await Policy.Handle<TimeoutException>()
                                       .RetryAsync(attempts)
                                       .ExecuteAsync(() => _tokensUsed(args));
        }

        /// <summary>
        /// Asks the service how many tokens args would use and reads the "tokens" value, which
        /// throws KeyNotFoundException if absent.
        /// </summary>
        private async Task<int> _tokensUsed(AIArgs args)
        {
            if(string.IsNullOrWhiteSpace(args.Model))
            {
                throw new ArgumentException("A model name must be supplied.", nameof(args.Model));
            }
            Dictionary<string, int> result;
            using (var requestMessage = new HttpRequestMessage(HttpMethod.Post, $"/ai/api/tokens"))
            {
                requestMessage.Content = new ObjectContent<AIArgs>(args, new JsonMediaTypeFormatter());
                using (var responseMessage = await client.SendAsync(requestMessage).ConfigureAwait(false))
                {
                    result = await client.HandleResponse<Dictionary<String, int>>(responseMessage).ConfigureAwait(false);
                }
            }
            return result["tokens"];
        }

        public async Task<SummaryResult> Summarize(SummarizeArgs args, int attempts = 0)
        {
            var result = await Policy.Handle<TimeoutException>()
                                     .RetryAsync(attempts)
                                     .ExecuteAsync(() => _summarize(args));
            // If the first response already reports Success or Failed, it is returned without
            // polling. Otherwise the loop waits one second, fetches the job again and repeats. A
            // Failed job is returned rather than thrown, so callers must check Status.
            while (result.Status != JobStatus.Success && result.Status != JobStatus.Failed)
            {
                await Task.Delay(1000);
                // Each poll gets its own budget of attempts retries. The lambda reads result when
                // it runs, so it uses the Id from the latest response.
                result = await Policy.Handle<TimeoutException>()
                                     .RetryAsync(attempts)
                                     .ExecuteAsync(() => _getSummary(result.Id));
            } 
            return result;
        }

        private async Task<SummaryResult> _summarize(SummarizeArgs args)
        {
            using (var requestMessage = new HttpRequestMessage(HttpMethod.Post, $"/ai/api/summarize"))
            {
                // The body is the DTO that args exposes through GetDTO, not args itself.
                requestMessage.Content = new ObjectContent<SummarizeRequestDTO>(args.GetDTO, new JsonMediaTypeFormatter());
                using (var responseMessage = await client.SendAsync(requestMessage).ConfigureAwait(false))
                {
                    return await client.HandleResponse<SummaryResult>(responseMessage).ConfigureAwait(false);
                }
            }
        }
        /// <summary>
        /// Follows the same job flow as Summarize, but the first request carries a graph DTO; both
        /// methods post to the same summarize path and poll through _getSummary.
        /// </summary>
        public async Task<SummaryResult> SummarizeDalnonixGraph(DalnonixGraphSourceArgs args, int attempts = 0)
        {
            var result = await Policy.Handle<TimeoutException>()
                                     .RetryAsync(attempts)
                                     .ExecuteAsync(() => _summarizeContentGraph(args));
            while (result.Status != JobStatus.Success && result.Status != JobStatus.Failed)
            {
                await Task.Delay(1000);
                result = await Policy.Handle<TimeoutException>()
                                     .RetryAsync(attempts)
                                     .ExecuteAsync(() => _getSummary(result.Id));
            } 
            return result;
        }

        private async Task<SummaryResult> _summarizeContentGraph(DalnonixGraphSourceArgs args)
        {
            using (var requestMessage = new HttpRequestMessage(HttpMethod.Post, $"/ai/api/summarize"))
            {
                requestMessage.Content = new ObjectContent<DalnonixGraphDTO>(args.GetDTO, new JsonMediaTypeFormatter());
                using (var responseMessage = await client.SendAsync(requestMessage).ConfigureAwait(false))
                {
                    return await client.HandleResponse<SummaryResult>(responseMessage).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Reads a job's current state by Id; the polling loops in both summarize methods call it.
        /// </summary>
        private async Task<SummaryResult> _getSummary(string id)
        {
            using (var requestMessage = new HttpRequestMessage(HttpMethod.Get, $"/ai/api/summarize/{id}"))
            {
                using (var responseMessage = await client.SendAsync(requestMessage).ConfigureAwait(false))
                {
                    return await client.HandleResponse<SummaryResult>(responseMessage).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Returns the embedding vector for one string, with content sent as the Text of an
        /// EmbedArgs body.
        /// </summary>
        public async Task<IEnumerable<float>> Embed(string content, int attempts = 0) 
        {
            return await Policy.Handle<TimeoutException>()
                                       .RetryAsync(attempts)
                                       .ExecuteAsync(() => _embed(content));

        }

        private async Task<IEnumerable<float>> _embed(string content) 
        {
            Dictionary<string, IEnumerable<float>> result;
            using (var requestMessage = new HttpRequestMessage(HttpMethod.Post, $"/ai/api/embed"))
            {
                requestMessage.Content = new ObjectContent<EmbedArgs>(new EmbedArgs{ Text = content }, new JsonMediaTypeFormatter());
                using (var responseMessage = await client.SendAsync(requestMessage).ConfigureAwait(false))
                {
                    result = await client.HandleResponse<Dictionary<String, IEnumerable<float>>>(responseMessage).ConfigureAwait(false);
                }
            }
            // Reads the "embedding" property, which throws KeyNotFoundException if it is missing.
            return result["embedding"];
        }

        /// <summary>
        /// Default HTTP factory: HttpClientFactory creates the clients, which are kept in the
        /// shared static cache under a key built from the endpoint and both keys. The key check
        /// runs once here, at creation, not per request.
        /// </summary>
        private static IHttpClientFactory CreateHttpClientFactory(string appKey, string secretKey)
        {
            Assert(appKey, secretKey);

            var factory = new HttpClientFactory();
            return new CachingHttpClientFactory(factory, uri => new AuthenticatingHttpClientCacheKey(uri, appKey, secretKey));
        }

        private static IHmacClientFactory CreateHmacClientFactory(string appKey, string secretKey)
        {
            return new HmacClientFactory(appKey, secretKey);
        }

        private static ISingleKeyClientFactory CreateSingleKeyClientFactory(string singleKey)
        {
            return new SingleKeyClientFactory(singleKey);
        }

        /// <summary>
        /// Blank means null, empty or whitespace only, so "  " is rejected; the parameter name in
        /// the exception shows which key failed.
        /// </summary>
        private static void Assert(string appKey, string secretKey)
        {
            if (String.IsNullOrWhiteSpace(appKey))
            {
                throw new ArgumentException("The value must contain at least one non-whitespace character.", nameof(appKey));
            }
            if (String.IsNullOrWhiteSpace(secretKey))
            {
                throw new ArgumentException("The value must contain at least one non-whitespace character.", nameof(secretKey));
            }
        }

    }
}
