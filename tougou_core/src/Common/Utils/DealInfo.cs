using Newtonsoft.Json;

namespace tougou_core.Common.Utils
{
    /// <summary>
    /// One contract of a ForU login, as the deal list shows it.
    /// </summary>
    public class DealInfo
    {
        [JsonProperty("deal_no")]
        public long DealNo { get; set; }

        [JsonProperty("server_name")]
        public string ServerName { get; set; }

        [JsonProperty("item_name")]
        public string ItemName { get; set; }

        [JsonProperty("additional_address1")]
        public string AdditionalAddress1 { get; set; }

        [JsonProperty("additional_address2")]
        public string AdditionalAddress2 { get; set; }
    }
}
