/*
 * Holds a top-level classification entry mapped from JSON by Newtonsoft, with its id, its name and
 * the secondary classifications nested under it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ICON_BIM_Desktop.Model
{
    [JsonObject]
    public class ClassificationPrimary
    {
        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string name { get; set; }
        [JsonProperty(PropertyName = "secondary")]
        public List<ClassificationSecondary> secondary { get; set; }
    }
}
