using Newtonsoft.Json;
using System.Collections.Generic;

namespace ICON_BIM_Desktop.Model
{
	/// <summary>
	/// Package serialized in a raw http response.
	/// </summary>
	[JsonObject]
    public class Package
	{
		[JsonProperty(PropertyName = "id")]
		public string id { get; set; }

		[JsonProperty(PropertyName = "name")]
		public string name { get; set; }

		/// <summary>
		/// Null for a package whose JSON has no series key.
		/// </summary>
		[JsonProperty(PropertyName = "series")]
		public List<Series> series { get; set; }

	}
}
