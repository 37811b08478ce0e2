/*
 * One chat turn with a role and content. Instances compare by value, so AIArgs can use them in set
 * differences.
 */
using Newtonsoft.Json;

namespace Dalnonix.ZalnoRo.Client.Core
{
    /// <summary>
    /// "role" and "content" are required. Roll can be "user", "system" or "assistant".
    /// </summary>
    public class ChatMessage
    {
        [JsonProperty(PropertyName = "content")]
        public string Content { get; set; }

        [JsonProperty(PropertyName = "role")]
        public string Role { get; set; }

        public override bool Equals(object? obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            ChatMessage? other = obj as ChatMessage;
            if (other == null)
            {
                return false;
            }

            return this.Content == other.Content &&
                this.Role == other.Role;
        }
        public override int GetHashCode()
        {
            // XORs the two string hashes, with null hashed as empty. Swapping content and role
            // gives the same hash, which is allowed because Equals still tells them apart.
            return (this.Content ?? "").GetHashCode() ^ (this.Role ?? "").GetHashCode();
        }
    }
}
