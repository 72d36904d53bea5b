using GalaSoft.MvvmLight;
using Newtonsoft.Json;

namespace ICON_BIM_Desktop.Model
{
    /// <summary>
    /// FileType serialized in a raw http response; ischecked is the client's own check box state.
    /// </summary>
    [JsonObject]
    public class FileType : ObservableObject
    {
        private bool isChecked;

        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string name { get; set; }

        [JsonIgnore]
        public bool ischecked
        {
            get { return isChecked; }
            set { Set(ref isChecked, value); }
        }
    }
}
