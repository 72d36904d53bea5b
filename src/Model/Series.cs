using Newtonsoft.Json;

namespace ICON_BIM_Desktop.Model
{
	/// <summary>
	/// Series serialized in a raw http response.
	/// </summary>
	[JsonObject]
    public class Series
    {
        /// <summary>
        /// Both fields stay null when their keys are absent.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string name { get; set; }
	}
}
