/*
 * Receives the completion message and the token usage read from a chat response.
 */
using Newtonsoft.Json;

namespace Dalnonix.ZalnoRo.Client.Core
{
    public class AIResponse
    {
        [JsonProperty(PropertyName = "completion")]
        public ChatMessage Completion;

        [JsonProperty(PropertyName = "usage")]
        public Usage Usage;
    }
}
