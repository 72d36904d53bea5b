using Newtonsoft.Json;
using System.Collections.Generic;

namespace ICON_BIM_Desktop.Model
{
	/// <summary>
	/// Supplier list serialized in a raw http response.
	/// </summary>
	[JsonObject]
    public class SupplierSection
    {
        [JsonProperty(PropertyName = "supplierlabel")]
        public string supplierlabel { get; set; }

        /// <summary>
        /// Null, not empty, when the response has no suppliers key.
        /// </summary>
        [JsonProperty(PropertyName = "suppliers")]
        public List<Supplier> suppliers { get; set; }
    }
}
