// Calls each job of ZalnoRoClient once on the text given.
// Usage: ZalnoRoExample <endpoint> <text> <singleKey> [<appKey> <secretKey>]
// With the HMAC keys the client signs its requests; without them it sends the single key.
using Dalnonix.ZalnoRo.Client;
using Dalnonix.ZalnoRo.Client.Core;
using Dalnonix.ZalnoRo.Client.Core.Summary;

// Checks for three or five arguments and returns 1 otherwise. With five it builds an HMAC client,
// and with three a single-key client. It then runs every client job once, in order, printing each
// result. The first listed model drives all the chat calls.
if (args.Length != 3 && args.Length != 5)
{
    Console.Error.WriteLine("Usage: ZalnoRoExample <endpoint> <text> <singleKey> [<appKey> <secretKey>]");
    return 1;
}
var endpoint = new Uri(args[0]);
var text = args[1];
// Read in both modes because the graph summary at the end passes the single key inside its own
// args, separate from the client's credentials.
var singleKey = args[2];
var client = args.Length == 5
    ? ZalnoRoClient.Create(endpoint, args[3], args[4])
    : ZalnoRoClient.Create(endpoint, singleKey);

var models = (await client.GetAllModels()).ToList();
Console.WriteLine($"Models: {string.Join(", ", models.Select(m => m.Name))}");
// Looks up the first listed model again by name; the result may be null, which is why the print
// uses null-conditional access.
var model = await client.GetModel(models[0].Name!);
Console.WriteLine($"GetModel: {model?.Name} by {model?.VendorName}, {model?.TokenLimit} tokens");

var chat = new AIArgs { Model = model!.Name!, Messages = new[] { new ChatMessage { Role = "user", Content = text } } };
var completion = await client.Complete(chat);
Console.WriteLine($"Complete: {completion.Role}: {completion.Content}");
// With includePrompts set, the user prompt is printed before the assistant's completion.
foreach (var message in await client.Extend(chat, includePrompts: true))
{
    Console.WriteLine($"Extend: {message.Role}: {message.Content}");
}
Console.WriteLine($"TokensUsed: {await client.TokensUsed(chat)}");

var embedding = (await client.Embed(text)).ToList();
Console.WriteLine($"Embed: {embedding.Count} values, first {string.Join(", ", embedding.Take(3))}");

var distill = await client.Summarize(new SummarizeArgs { Document = text, Method = SummaryType.distill });
// Prints the result text on success and falls back to the error text through the null-conditional
// chain.
Console.WriteLine($"Summarize distill: {distill.Status}: {distill.Success?.Result ?? distill.Error?.Error}");
var search = await client.Summarize(new SummarizeArgs { Document = text, Question = text, Method = SummaryType.search });
Console.WriteLine($"Summarize search: {search.Status}: {search.Success?.Result ?? search.Error?.Error}");

// The query is left empty and the printed text is used as the question.
var graph = await client.SummarizeDalnonixGraph(new DalnonixGraphSourceArgs { SingleKey = singleKey, Query = "", Question = text, Method = SummaryType.search });
Console.WriteLine($"SummarizeDalnonixGraph: {graph.Status}: {graph.Success?.Result ?? graph.Error?.Error}");
return 0;
