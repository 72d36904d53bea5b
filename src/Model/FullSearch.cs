/*
 * Top-level JSON shape of a full search response, gathering each named section into one object so
 * a single deserialization fills them all.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ICON_BIM_Desktop.Model
{
    [JsonObject]
    public class FullSearch
    {
        [JsonProperty(PropertyName = "DisciplineSection")]
        public DisciplineSection DisciplineSection { get; set; }

        [JsonProperty(PropertyName = "DepartmentSection")]
        public DepartmentSection DepartmentSection { get; set; }

        [JsonProperty(PropertyName = "Classifications")]
        public Classifications Classifications { get; set; }

        [JsonProperty(PropertyName = "SupplierSection")]
        public SupplierSection SupplierSection { get; set; }

        [JsonProperty(PropertyName = "PackageSection")]
        public PackageSection PackageSection { get; set; }

        /// <summary>
        /// PropertyName ties this property to the key FormatsSection, which differs from the type
        /// name FormatSection.
        /// </summary>
        [JsonProperty(PropertyName = "FormatsSection")]
        public FormatSection FormatsSection { get; set; }

        /// <summary>
        /// Unlike the other sections, file types arrive as a bare JSON array rather than as an
        /// object with a label.
        /// </summary>
        [JsonProperty(PropertyName = "FileTypeSection")]
        public List<FileType> FileTypeSection { get; set; }
    }
}
