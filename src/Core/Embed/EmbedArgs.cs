using Newtonsoft.Json;

namespace Dalnonix.ZalnoRo.Client.Core.Embed
{
    /// <summary>
    /// This method accepts much larger strings than standard embedding endpoints. Strings must be under 50,000 characters.
    /// Each Embeddings item is 6144 items long.
    /// </summary>
    public class EmbedArgs
    {
        /// <summary>
        /// This method accepts much larger strings than standard embedding endpoints. Strings must be under 50,000 characters.
        /// Each Embeddings item is 6144 items long.
        /// </summary>
        [JsonProperty(PropertyName = "text")]
        public string Text { get; set; }

        /// <summary>
        /// Equality and hash depend only on Text.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            EmbedArgs? other = obj as EmbedArgs;
            if (other == null)
            {
                return false;
            }

            return this.Text == other.Text;
        }
        public override int GetHashCode()
        {
            // Throws if Text is null.
            return this.Text.GetHashCode();
        }
    }
}
