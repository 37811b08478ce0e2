using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dalnonix.ZalnoRo.Client.Core.Summary
{
    /// <summary>
    /// Summary arguments; Document and DocumentType are sent nested under haystack.
    /// </summary>
    public class SummarizeArgs
    {
        [JsonProperty(PropertyName = "document_type")]
        public string DocumentType { get; set; } = "string_literal";

        /// <summary>
        /// Context page content or document to be summarized.
        /// </summary>
        [JsonProperty(PropertyName = "document")]
        public string Document { get; set; }

        /// <summary>
        /// Value used to drive summarization when Method = "distill"
        /// Value = guidance for the summarization result
        /// </summary>
        [JsonProperty(PropertyName = "question")]
        public string Question { get; set; }

        /// <summary>
        /// "Distill" for text summarization (up to 5000 tokens), "Search" for question answering (from LLM knowledge only, not as high quality.)
        /// </summary>
        [JsonProperty(PropertyName = "method")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SummaryType Method { get; set; }

        /// <summary>
        /// Fresh DTO each access; DocumentType maps to source_type and Question to needle.
        /// </summary>
        internal SummarizeRequestDTO GetDTO
        {
            get
            {
                var returnObject = new SummarizeRequestDTO();
                returnObject.Haystack = new Haystack();
                returnObject.Needle = this.Question;
                returnObject.Haystack.Value = this.Document;
                returnObject.Haystack.SourceType = this.DocumentType;
                returnObject.Method = this.Method;
                return returnObject;
            }
        }

        /// <summary>
        /// DocumentType is excluded from equality and from the hash.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            SummarizeArgs? other = obj as SummarizeArgs;
            if (other == null)
            {
                return false;
            }

            return
                this.Document == other.Document &&
                this.Question == other.Question &&
                this.Method == other.Method;
        }

        public override int GetHashCode()
        {
            return (this.Document ?? "").GetHashCode() + (this.Question ?? "").GetHashCode() + this.Method.GetHashCode();
        }
    }

    /// <summary>
    /// Wire shape actually serialized for a summary request.
    /// </summary>
    internal class SummarizeRequestDTO
    {
        /// <summary>
        /// Context page content or document to be summarized.
        /// </summary>
        [JsonProperty(PropertyName = "haystack")]
        public Haystack Haystack { get; set; }

        /// <summary>
        /// Value used to drive summarization when Method = "distill"
        /// Value = guidance for the summarization result
        /// </summary>
        [JsonProperty(PropertyName = "needle")]
        public string Needle { get; set; }

        /// <summary>
        /// "Distill" for text summarization (up to 5000 tokens), "Search" for question answering (from LLM knowledge only, not as high quality.)
        /// </summary>
        [JsonProperty(PropertyName = "method")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SummaryType Method { get; set; }
    }

    /// <summary>
    /// Source type and content of the document being summarized.
    /// </summary>
    internal class Haystack
    {
        /// <summary>
        /// "string_literal" is the only supported value
        /// </summary>
        [JsonProperty(PropertyName = "source_type")]
        public string SourceType { get; set; }

        /// <summary>
        /// Context page content or document to be summarized.
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
    }
}
