/*
 * Holds a leaf classification entry mapped from JSON, with only an id and a name.
 */
using Newtonsoft.Json;

namespace ICON_BIM_Desktop.Model
{
    [JsonObject]
    public class ClassificationTertiary
    {
        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string name { get; set; }
    }
}
