using Newtonsoft.Json;
using System.Collections.Generic;

namespace ICON_BIM_Desktop.Model
{
	/// <summary>
	/// DisciplineSection serialized in a raw http response.
	/// </summary>
	[JsonObject]
    public class DisciplineSection
	{
		[JsonProperty(PropertyName = "disciplinelabel")]
		public string disciplinelabel { get; set; }

        /// <summary>
        /// The label and the list are separate keys; either stays null when absent.
        /// </summary>
        [JsonProperty(PropertyName = "disciplinetypes")]
        public List<DisciplineType> disciplinetypes { get; set; }

	}
}
