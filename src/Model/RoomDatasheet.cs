using Newtonsoft.Json;

namespace ICON_BIM_Desktop.Model
{
	/// <summary>
	/// RoomDatasheet serialized in a raw http response.
	/// </summary>
	[JsonObject]
    public class RoomDatasheet
    {
        /// <summary>
        /// The JSON key id maps to itemid, so serializing writes "id", not "itemid".
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string itemid { get; set; }

        [JsonProperty(PropertyName = "departmentid")]
        public string departmentid { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string name { get; set; }

    }
}
