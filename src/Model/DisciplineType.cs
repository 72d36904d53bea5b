/*
 * JSON shape of one discipline group, holding its id, its name and a nested list of disciplines.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ICON_BIM_Desktop.Model
{
    [JsonObject]
    public class DisciplineType
	{
		[JsonProperty(PropertyName = "id")]
		public string id { get; set; }

		[JsonProperty(PropertyName = "name")]
		public string name { get; set; }

		[JsonProperty(PropertyName = "disciplines")]
		public List<Discipline> disciplines { get; set; }
	}
}
