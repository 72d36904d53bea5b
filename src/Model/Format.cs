using Newtonsoft.Json;

namespace ICON_BIM_Desktop.Model
{
	/// <summary>
	/// Format serialized in a raw http response.
	/// </summary>
	[JsonObject]
    public class Format
	{
		/// <summary>
		/// Both fields stay null when the response omits their keys.
		/// </summary>
		[JsonProperty(PropertyName = "id")]
		public string id { get; set; }

		[JsonProperty(PropertyName = "name")]
		public string name { get; set; }
	}
}
