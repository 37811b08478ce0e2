/*
 * Holds the body of a chat request, with property names mapped to JSON and Temperature written as
 * its enum name. Two instances are equal when model, temperature and the set of messages match.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dalnonix.ZalnoRo.Client.Core
{
    /// <summary>
    /// GPT endpoint arguments. "messages" is required. See nested ChatMessage class.
    /// </summary>
    public class AIArgs
    {
        [JsonProperty(PropertyName = "model")]
        public string Model { get; set; }

        /// <summary>
        /// "messages" required. See nested ChatMessage class.
        /// </summary>
        [JsonProperty(PropertyName = "messages")]
        public IEnumerable<ChatMessage> Messages { get; set; } = new List<ChatMessage>();

        /// <summary>
        /// DEFAULT | MIN | MAX
        /// </summary>
        [JsonProperty(PropertyName = "temperature")]
        [JsonConverter(typeof(StringEnumConverter))]
        public Temperature Temperature { get; set; }

        public override bool Equals(object? obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            AIArgs? other = obj as AIArgs;
            if (other == null)
            {
                return false;
            }

            // Except compares messages with ChatMessage.Equals and drops duplicates, so the lists
            // are compared as sets in both directions: [a, a, b] equals [b, a].
            List<ChatMessage> myNotOtherList = Messages.Except(other.Messages).ToList();
            List<ChatMessage> otherNotMyList = other.Messages.Except(Messages).ToList();

            return
                this.Model == other.Model &&
                this.Temperature == other.Temperature &&
                !myNotOtherList.Any() &&
                !otherNotMyList.Any();
        }

        public override int GetHashCode()
        {
            // Only Model feeds the hash, which stays consistent with Equals because equal args
            // always share a Model.
            return (this.Model ?? "").GetHashCode();
        }
    }
}
