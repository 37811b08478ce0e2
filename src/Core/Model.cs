/*
 * Describes one model as read from JSON: its name, vendor fields, token limit and the
 * millicents_per_1k figure. Missing integers stay 0.
 */
using Newtonsoft.Json;

namespace Dalnonix.ZalnoRo.Client.Core
{
    public class Model
    {
        [JsonProperty(PropertyName = "name")]
        public string? Name { get; set; }

        [JsonProperty(PropertyName = "vendor_name")]
        public string? VendorName { get; set; }

        [JsonProperty(PropertyName = "vendor")]
        public string? Vendor { get; set; }

        [JsonProperty(PropertyName = "token_limit")]
        public int TokenLimit { get; set; }

        [JsonProperty(PropertyName = "millicents_per_1k")]
        public int MillicentsPer1k { get; set; }
    }
}
