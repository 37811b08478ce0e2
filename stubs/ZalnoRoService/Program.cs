// Stand-in for the ZalnoRo AI service, which can't be reached from here: a small local
// replacement that serves the routes the library calls under /ai/api/. Every answer is computed
// from the request: an echo model, word-count tokens, hashed-word embeddings and summaries made of
// the document's own sentences. Settings: AppKey, SecretKey (base64) and SingleKey.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Dalnonix.ZalnoRo.Client.Core;
using Dalnonix.ZalnoRo.Client.Core.Embed;
using Dalnonix.ZalnoRo.Client.Core.Summary;
using Dalnonix.ZalnoRo.Client.Hmac;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// Builds a minimal web app whose answers are computed from the request and a few fixed tables. The
// first middleware copies the whole request body into context.Items before the credential check,
// so the same bytes are checked and later parsed by Read<T>. A refused request gets 401 and no
// route runs. A summarize job is computed in full when submitted and stored by id in a concurrent
// dictionary. The submit answer still carries the job marked Running, so the final result is seen
// only through a GET on that id.
ZalnoRoService.StandInService.Build(args).Run();

namespace ZalnoRoService
{
    public static class StandInService
    {
        private const int EmbeddingLength = 6144;
        private const int MaxEmbedLength = 50000;

        private static readonly Model[] Models =
        {
            new Model { Name = "echo-small", VendorName = "Stand-in", Vendor = "stand-in", TokenLimit = 4096, MillicentsPer1k = 100 },
            new Model { Name = "echo-large", VendorName = "Stand-in", Vendor = "stand-in", TokenLimit = 32768, MillicentsPer1k = 400 },
        };

        private record ContentItem(string Title, string Text);

        public static WebApplication Build(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var appKey = app.Configuration["AppKey"];
            var secret = app.Configuration["SecretKey"] is string secretKey ? Convert.FromBase64String(secretKey) : null;
            var singleKey = app.Configuration["SingleKey"];
            var content = JsonConvert.DeserializeObject<ContentItem[]>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "content.json")))!;
            var jobs = new ConcurrentDictionary<string, SummaryResult>();

            app.Use(async (context, next) =>
            {
                using var buffer = new MemoryStream();
                await context.Request.Body.CopyToAsync(buffer);
                var body = buffer.ToArray();
                context.Items["body"] = body;
                if (!IsAuthorized(context.Request, body, appKey, secret, singleKey))
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }
                await next();
            });

            app.MapGet("/ai/api/models", () => Json(new { models = Models }));

            app.MapPost("/ai/api/complete", (HttpContext context) =>
            {
                var args = Read<AIArgs>(context);
                var messages = args.Messages?.ToList() ?? new List<ChatMessage>();
                if (!Models.Any(m => m.Name == args.Model) || messages.Count == 0)
                {
                    return Results.Text($"Model '{args.Model}' is unknown or no messages were given.", statusCode: 400);
                }
                var prompt = messages.LastOrDefault(m => m.Role == "user") ?? messages.Last();
                var completion = new ChatMessage { Role = "assistant", Content = prompt.Content };
                var usage = new Usage { PromptTokens = CountTokens(messages), CompletionTokens = CountTokens(new[] { completion }) };
                usage.TotalTokens = usage.PromptTokens + usage.CompletionTokens;
                return Json(new AIResponse { Completion = completion, Usage = usage });
            });

            app.MapPost("/ai/api/tokens", (HttpContext context) =>
            {
                var args = Read<AIArgs>(context);
                if (!Models.Any(m => m.Name == args.Model))
                {
                    return Results.Text($"Model '{args.Model}' is unknown.", statusCode: 400);
                }
                return Json(new { tokens = CountTokens(args.Messages ?? Array.Empty<ChatMessage>()) });
            });

            app.MapPost("/ai/api/embed", (HttpContext context) =>
            {
                var text = Read<EmbedArgs>(context).Text ?? "";
                if (text.Length == 0 || text.Length >= MaxEmbedLength)
                {
                    return Results.Text($"The text must have 1 to {MaxEmbedLength - 1} characters.", statusCode: 400);
                }
                var embedding = new float[EmbeddingLength];
                foreach (var word in Words(text))
                {
                    embedding[BitConverter.ToUInt32(MD5.HashData(Encoding.UTF8.GetBytes(word))) % EmbeddingLength]++;
                }
                var norm = MathF.Sqrt(embedding.Sum(value => value * value));
                return Json(new { embedding = embedding.Select(value => value / MathF.Max(norm, 1)) });
            });

            app.MapPost("/ai/api/summarize", (HttpContext context) =>
            {
                var request = Read<JObject>(context);
                var job = new SummaryResult { Id = Guid.NewGuid().ToString("N"), Status = JobStatus.Running, StartTime = DateTime.UtcNow };
                jobs[job.Id] = Summarize(job, request, content, singleKey);
                return Json(job);
            });

            app.MapGet("/ai/api/summarize/{id}", (string id) =>
                jobs.TryGetValue(id, out var job) ? Json(job) : Results.NotFound());

            return app;
        }

        /// <summary>
        /// Checks the credential with the library's own receiving-side parts of the HMAC scheme.
        /// </summary>
        private static bool IsAuthorized(HttpRequest request, byte[] body, string? appKey, byte[]? secret, string? singleKey)
        {
            string authorization = request.Headers.Authorization.ToString();
            if (authorization.StartsWith("epi-hmac ") && appKey != null && secret != null)
            {
                var declaration = HmacDeclaration.Parse(authorization.Substring("epi-hmac ".Length));
                if (!declaration.IsWellFormed() || declaration.ApplicationKey != appKey)
                {
                    return false;
                }
                var message = new DefaultHmacMessageBuilder()
                    .AddApplicationKey(declaration.ApplicationKey)
                    .AddTimestamp(declaration.Timestamp)
                    .AddNonce(declaration.Nonce)
                    .AddMethod(request.Method)
                    .AddTarget(request.Path + request.QueryString)
                    .AddBody(body)
                    .ToMessage();
                return new Sha256HmacAlgorithm(secret).Compute(message) == declaration.Signature;
            }
            return authorization.StartsWith("epi-single ") && singleKey != null
                && authorization.Substring("epi-single ".Length) == singleKey;
        }

        private static SummaryResult Summarize(SummaryResult job, JObject request, ContentItem[] content, string? singleKey)
        {
            var haystack = request["haystack"];
            var document = (string?)haystack?["value"] ?? "";
            string? error = null;
            if ((string?)haystack?["source_type"] == "dalnonix-graph")
            {
                var query = (string?)haystack["query"] ?? "";
                document = string.Join(" ", content
                    .Where(item => (item.Title + " " + item.Text).Contains(query, StringComparison.OrdinalIgnoreCase))
                    .Select(item => item.Text));
                if (singleKey == null || (string?)haystack["single_key"] != singleKey)
                {
                    error = "The content graph refused the single key.";
                }
            }
            var sentences = Regex.Split(document.Trim(), @"(?<=[.!?])\s+").Where(s => s.Length > 0).ToArray();
            error ??= sentences.Length == 0 ? "The document is empty." : null;

            var result = new SummaryResult { Id = job.Id, StartTime = job.StartTime, StopTime = DateTime.UtcNow };
            if (error != null)
            {
                result.Status = JobStatus.Failed;
                result.Error = new SummaryErrorResult { Error = error };
                return result;
            }
            var needle = Words((string?)request["needle"] ?? "");
            var summary = (string?)request["method"] == nameof(SummaryType.search)
                ? sentences.OrderByDescending(sentence => Words(sentence).Intersect(needle).Count()).First()
                : string.Join(" ", sentences.Take(3));
            result.Status = JobStatus.Success;
            result.Success = new SummarySuccessOutput { Result = summary };
            return result;
        }

        private static string[] Words(string text)
        {
            return Regex.Matches(text.ToLowerInvariant(), @"\w+").Select(match => match.Value).ToArray();
        }

        private static int CountTokens(IEnumerable<ChatMessage> messages)
        {
            return messages.Sum(message => Words(message.Content ?? "").Length);
        }

        private static T Read<T>(HttpContext context)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString((byte[])context.Items["body"]!))!;
        }

        private static IResult Json(object value)
        {
            return Results.Content(JsonConvert.SerializeObject(value), "application/json");
        }
    }
}
