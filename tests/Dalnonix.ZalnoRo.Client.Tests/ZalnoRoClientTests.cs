/*
 * Shares one running service across all tests through the class fixture, while each test builds
 * fresh clients from the fixture's endpoint and keys. The expected values follow the service's
 * rules shown in its routes. A completion echoes the last user message, and tokens are word
 * counts. Embeddings have 6144 hashed-word slots, and summaries are built from the document's own
 * sentences.
 */
using Dalnonix.ZalnoRo.Client.Core;
using Dalnonix.ZalnoRo.Client.Core.Summary;
using Xunit;

namespace Dalnonix.ZalnoRo.Client.Tests
{
    /// <summary>
    /// One test a job, each through ZalnoRoClient.Create against the stand-in service.
    /// </summary>
    public class ZalnoRoClientTests : IClassFixture<StandInFixture>
    {
        private readonly StandInFixture service;

        public ZalnoRoClientTests(StandInFixture service)
        {
            this.service = service;
        }

        private ZalnoRoClient HmacClient() => ZalnoRoClient.Create(service.Endpoint, StandInFixture.AppKey, StandInFixture.SecretKey);

        private ZalnoRoClient SingleKeyClient() => ZalnoRoClient.Create(service.Endpoint, StandInFixture.SingleKey);

        /// <summary>
        /// Each prompt becomes a user message in the given order, so the last argument is the last
        /// user message.
        /// </summary>
        private static AIArgs Chat(string model, params string[] prompts)
        {
            return new AIArgs { Model = model, Messages = prompts.Select(p => new ChatMessage { Role = "user", Content = p }).ToList() };
        }

        [Fact]
        public async Task HmacClientSignsItsRequestsAndAWrongSecretIsRefused()
        {
            // The service echoes the last user message, so getting the text back proves the signed
            // request was accepted.
            Assert.Equal("signed body", (await HmacClient().Complete(Chat("echo-small", "signed body"))).Content);

            // A different base64 secret passes Create's check but yields a different signature, so
            // the service answers 401 and the client throws NotAuthorizedException.
            var wrongSecret = ZalnoRoClient.Create(service.Endpoint, StandInFixture.AppKey, "d3Xtpuzee9NvnrO7");
            await Assert.ThrowsAsync<NotAuthorizedException>(() => wrongSecret.GetAllModels());
        }

        [Fact]
        public async Task SingleKeyClientSendsItsKeyAndAWrongKeyIsRefused()
        {
            Assert.Equal("single", (await SingleKeyClient().Complete(Chat("echo-small", "single"))).Content);

            var wrongKey = ZalnoRoClient.Create(service.Endpoint, "wrong-single");
            await Assert.ThrowsAsync<NotAuthorizedException>(() => wrongKey.GetAllModels());
        }

        [Fact]
        public async Task ModelsAreListedAndFoundByNameIgnoringCase()
        {
            var client = SingleKeyClient();
            // The order is that of the service's model table.
            Assert.Equal(new[] { "echo-small", "echo-large" }, (await client.GetAllModels()).Select(m => m.Name));

            // The test expects the name match to ignore case, and an unknown name to give null
            // rather than throw.
            var model = await client.GetModel("ECHO-Large");
            Assert.Equal(("echo-large", 32768), (model!.Name, model.TokenLimit));
            Assert.Null(await client.GetModel("no-such-model"));
        }

        [Fact]
        public async Task CompleteAnswersTheLastUserMessageAndRejectsAnUnknownModel()
        {
            var completion = await HmacClient().Complete(Chat("echo-large", "first", "second question"));
            // Of the two user messages, the service answers with the last one, under the assistant
            // role.
            Assert.Equal(("assistant", "second question"), (completion.Role, completion.Content));

            // The service answers 400 with text naming the model, and RestClient keeps that body
            // as the ValidationException message.
            var error = await Assert.ThrowsAsync<ValidationException>(() => HmacClient().Complete(Chat("no-such-model", "hi")));
            Assert.Contains("no-such-model", error.Message);
        }

        [Fact]
        public async Task ExtendPutsTheCompletionAfterThePrompts()
        {
            var messages = (await HmacClient().Extend(Chat("echo-small", "hello there"), includePrompts: true)).ToList();
            Assert.Equal(new[] { "user", "assistant" }, messages.Select(m => m.Role));

            var completionOnly = await HmacClient().Extend(Chat("echo-small", "hello there"));
            Assert.Equal("assistant", Assert.Single(completionOnly).Role);
        }

        [Fact]
        public async Task TokensUsedCountsTheWordsOfEveryMessage()
        {
            // The service counts \w+ words across all messages: "one two three" gives 3 and "four"
            // gives 1, so the total is 4.
            Assert.Equal(4, await HmacClient().TokensUsed(Chat("echo-small", "one two three", "four")));
        }

        [Fact]
        public async Task EmbedGivesEqualVectorsForEqualTextsAndRejectsTooLongText()
        {
            var client = HmacClient();
            var first = (await client.Embed("graph of pages")).ToList();
            // The length matches the service's EmbeddingLength. Equal texts hash the same words
            // into the same slots, so their vectors match.
            Assert.Equal(6144, first.Count);
            Assert.Equal(first, await client.Embed("graph of pages"));
            Assert.NotEqual(first, await client.Embed("another text"));

            // The service accepts only up to 49999 characters, so 50000 gives 400 and then
            // ValidationException.
            await Assert.ThrowsAsync<ValidationException>(() => client.Embed(new string('a', 50000)));
        }

        [Fact]
        public async Task SummarizePollsUntilTheJobEnds()
        {
            var found = await HmacClient().Summarize(new SummarizeArgs
            {
                Document = "Cats sleep a lot. Support answers by phone. Dogs bark.",
                Question = "how does support answer",
                Method = SummaryType.search
            });
            // The question's words are how, does, support and answer. "Support answers by phone."
            // shares only "support", which scores 1, while the other two sentences score 0, so it
            // wins.
            Assert.Equal((JobStatus.Success, "Support answers by phone."), (found.Status, found.Success!.Result));

            var empty = await HmacClient().Summarize(new SummarizeArgs { Document = "", Method = SummaryType.distill });
            // An empty document splits into no sentences, so the job ends Failed with an error
            // text.
            Assert.Equal(JobStatus.Failed, empty.Status);
            Assert.NotNull(empty.Error!.Error);
        }

        [Fact]
        public async Task SummarizeDalnonixGraphReadsTheMatchingItemsWithTheSingleKey()
        {
            var args = new DalnonixGraphSourceArgs { SingleKey = StandInFixture.SingleKey, Query = "pricing", Method = SummaryType.distill };
            var result = await SingleKeyClient().SummarizeDalnonixGraph(args);
            Assert.Equal(JobStatus.Success, result.Status);
            // The service joins the texts of its content items whose title or text contains
            // "pricing".
            Assert.Contains("basic plan", result.Success!.Result);

            args.SingleKey = "wrong-single";
            // The client's own key is still right, so the request succeeds. Only the single key
            // inside the args is refused, which fails the job itself.
            Assert.Equal(JobStatus.Failed, (await SingleKeyClient().SummarizeDalnonixGraph(args)).Status);

            var queryOnly = new HashSet<DalnonixGraphSourceArgs> { new DalnonixGraphSourceArgs { Query = "pricing" } };
            // The test expects two separately built args with the same Query to match under
            // HashSet's Equals and GetHashCode.
            Assert.Contains(new DalnonixGraphSourceArgs { Query = "pricing" }, queryOnly);
        }
    }
}
