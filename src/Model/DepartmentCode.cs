/*
 * Groups a list of departments under a code that has its own id and name.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ICON_BIM_Desktop.Model
{
    [JsonObject]
    public class DepartmentCode
    {
        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string name { get; set; }
        /// <summary>
        /// The incoming key is the singular "department"; the attribute's name, not the property's,
        /// must match it.
        /// </summary>
        [JsonProperty(PropertyName = "department")]
        public List<Department> departments { get; set; }
    }
}
