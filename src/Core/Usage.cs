/*
 * Token counts read from a response into public fields. Counts missing from the JSON stay 0.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dalnonix.ZalnoRo.Client.Core
{
    public class Usage
    {
        [JsonProperty(PropertyName = "prompt_tokens")]
        public int PromptTokens;

        [JsonProperty(PropertyName = "completion_tokens")]
        public int CompletionTokens;

        [JsonProperty(PropertyName = "total_tokens")]
        public int TotalTokens;
    }
}
