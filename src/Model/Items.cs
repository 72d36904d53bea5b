using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace ICON_BIM_Desktop.Model
{
	/// <summary>
	/// Items serialized in a raw http response.
	/// </summary>
	[JsonObject]
    public class Items
	{
		/// <summary>
		/// Starts empty, so a response without SearchResults still gives a list rather than null.
		/// </summary>
		public Items()
		{
			ItemsList = new ObservableCollection<Item>();
		}

		/// <summary>
		/// List of items
		/// </summary>
		[JsonProperty(PropertyName = "SearchResults")]
		public ObservableCollection<Item> ItemsList { get; set; }
    }
}
