/*
 * JSON shape of the department part of a search response: a display label, its department codes
 * and the room datasheets listed under it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ICON_BIM_Desktop.Model
{
	/// <summary>
	/// DepartmentSection serialized in a raw http response.
	/// </summary>
	[JsonObject]
    public class DepartmentSection
	{
		[JsonProperty(PropertyName = "departmentlabel")]
		public string departmentlabel { get; set; }

        [JsonProperty(PropertyName = "departmentcode")]
        public List<DepartmentCode> departmentcode { get; set; }

		[JsonProperty(PropertyName = "roomdatasheets")]
		public List<RoomDatasheet> roomdatasheets { get; set; }

	}
}
