/*
 * Maps public graph-source arguments onto the internal request shape. GetDTO puts Question into
 * needle and the source type, key and query into a nested haystack, and keeps Method. The DTO
 * classes give these fields snake_case JSON names and write Method as its enum name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dalnonix.ZalnoRo.Client.Core.Summary
{
    internal class DalnonixGraphDTO
    {
        [JsonProperty(PropertyName = "haystack")]
        public GraphHaystack Haystack { get; set; }

        [JsonProperty(PropertyName = "needle")]
        public string Needle { get; set; }

        [JsonProperty(PropertyName = "method")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SummaryType Method { get; set; }
    }

    internal class GraphHaystack
    {
        [JsonProperty(PropertyName = "source_type")]
        public string SourceType { get; set; }

        [JsonProperty("single_key")]
        public string SingleKey { get; set; }

        [JsonProperty("query")]
        public string Query { get; set; }
    }

    public class DalnonixGraphSourceArgs
    {
        [JsonProperty("source_type")]
        public string SourceType { get; set; } = "dalnonix-graph";

        [JsonProperty("single_key")]
        public string SingleKey { get; set; }

        [JsonProperty("query")]
        public string Query { get; set; }

        /// <summary>
        /// Has no JsonProperty, so it only reaches the request as needle through GetDTO.
        /// </summary>
        public string Question { get; set; }

        public SummaryType Method { get; set; }

        /// <summary>
        /// Each read builds a new DTO from the current values, so a DTO taken earlier does not see
        /// later edits to these args.
        /// </summary>
        internal DalnonixGraphDTO GetDTO
        {
            get {
                DalnonixGraphDTO returnObject = new DalnonixGraphDTO();
                returnObject.Haystack = new GraphHaystack();
                returnObject.Needle = this.Question;
                returnObject.Haystack.Query = this.Query;
                returnObject.Haystack.SingleKey = this.SingleKey;
                returnObject.Haystack.SourceType = this.SourceType;
                returnObject.Method = this.Method;
                return returnObject;
            }
        }


        public override bool Equals(object? obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            DalnonixGraphSourceArgs? other = obj as DalnonixGraphSourceArgs;
            if (other == null)
            {
                return false;
            }

            // Question and Method are not compared, so two args that differ only in question are
            // equal.
            return
                this.SourceType == other.SourceType &&
                this.SingleKey == other.SingleKey &&
                this.Query == other.Query;
        }

        public override int GetHashCode()
        {
            // Sums the hashes of the same three fields that Equals compares, with null treated as
            // empty.
            return (this.SourceType ?? "").GetHashCode() + (this.SingleKey ?? "").GetHashCode() + (this.Query ?? "").GetHashCode();
        }
    }
}
