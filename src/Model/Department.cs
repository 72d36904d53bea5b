/*
 * Maps one JSON department object to its id and display name.
 */
using Newtonsoft.Json;

namespace ICON_BIM_Desktop.Model
{
    [JsonObject]
    public class Department
    {
        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string name { get; set; }
    }
}
