/*
 * Holds a mid-level classification entry mapped from JSON, carrying an id and a name plus the
 * tertiary entries found under the "tertiary" key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ICON_BIM_Desktop.Model
{
    [JsonObject]
    public class ClassificationSecondary
    {
        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string name { get; set; }
        [JsonProperty(PropertyName = "tertiary")]
        public List<ClassificationTertiary> tertiary { get; set; }
    }
}
