using Newtonsoft.Json;
using System.Collections.Generic;

namespace ICON_BIM_Desktop.Model
{
	/// <summary>
	/// Classifications list serialized in a raw http response.
	/// </summary>
	[JsonObject]
    public class Classifications
	{
		/// <summary>
		/// Only primary is read; Newtonsoft ignores other keys in this object.
		/// </summary>
		[JsonProperty(PropertyName = "primary")]
		public List<ClassificationPrimary> primary { get; set; }

	}
}
