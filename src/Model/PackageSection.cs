using Newtonsoft.Json;
using System.Collections.Generic;

namespace ICON_BIM_Desktop.Model
{
	/// <summary>
	/// Package list serialized in a raw http response.
	/// </summary>
	[JsonObject]
    public class PackageSection
	{
		[JsonProperty(PropertyName = "packagelabel")]
		public string packagelabel { get; set; }

		/// <summary>
		/// Null, not empty, when the response has no packages key.
		/// </summary>
		[JsonProperty(PropertyName = "packages")]
		public List<Package> packages { get; set; }
	}
}
