/*
 * Maps one discipline entry from JSON to its id and name, both kept as strings.
 */
using Newtonsoft.Json;

namespace ICON_BIM_Desktop.Model
{
    [JsonObject]
    public class Discipline
    {
        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string name { get; set; }
    }
}
