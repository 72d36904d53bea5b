using Newtonsoft.Json;
using System.Collections.Generic;

namespace ICON_BIM_Desktop.Model
{
    /// <summary>
    /// Format list serialized in a raw http response.
    /// </summary>
    [JsonObject]
    public class FormatSection
    {
        [JsonProperty(PropertyName = "formatlabel")]
        public string formatlabel { get; set; }

        /// <summary>
        /// Null, not empty, when the response has no formats key.
        /// </summary>
        [JsonProperty(PropertyName = "formats")]
        public List<Format> formats { get; set; }
    }
}
