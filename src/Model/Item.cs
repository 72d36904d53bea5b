/*
 * JSON shape of a single search result file, plus computed properties that are never serialized.
 * The serialized fields are mostly plain strings. The JsonIgnore properties build display text, a
 * numeric size, a trimmed name, a date-stamped local file name and an absolute thumbnail address
 * from them. isinshortlist and status are set only on the client.
 */
using ICON_BIM_Desktop.Web;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace ICON_BIM_Desktop.Model
{
	/// <summary>
	/// Item serialized in a raw http response.
	/// </summary>
	[JsonObject]
    public class Item
	{
		#region Serialized Properties

		[JsonProperty(PropertyName = "fileid")]
		public string fileid { get; set; }

		[JsonProperty(PropertyName = "cadblockid")]
		public string cadblockid { get; set; }

		[JsonProperty(PropertyName = "displayname")]
		public string displayname { get; set; }

		[JsonProperty(PropertyName = "filename")]
		public string filename { get; set; }

		[JsonProperty(PropertyName = "filelocation")]
		public string filelocation { get; set; }

		[JsonProperty(PropertyName = "thumbnail")]
		public string thumbnail { get; set; }

		[JsonProperty(PropertyName = "classification")]
		public string classification { get; set; }

		[JsonProperty(PropertyName = "filesize")]
        public string filesize { get; set; }

		[JsonProperty(PropertyName = "date")]
		public string date { get; set; }

		[JsonProperty(PropertyName = "cadblockimage")]
		public string cadblockimage { get; set; }

		[JsonProperty(PropertyName = "resultgroup")]
		public string resultgroup { get; set; }

		[JsonProperty(PropertyName = "description")]
		public string description { get; set; }

		/// <summary>
		/// familyversion is the only numeric serialized field, and a missing key leaves it at 0.
		/// </summary>
		[JsonProperty(PropertyName = "familyversion")]
		public int familyversion { get; set; }

		[JsonProperty(PropertyName = "filetype")]
		public string filetype { get; set; }

		[JsonProperty(PropertyName = "applicationdescription")]
		public string applicationdescription { get; set; }

		[JsonProperty(PropertyName = "application")]
		public string application { get; set; }

		#endregion Serialized Properties

		[JsonIgnore]
		public string displayapplicationdescription
        {
            get
            {
				// A null part concatenates as empty text, so only the space remains if both parts
				// are missing.
				return application + " " + applicationdescription;
            }
        }

		[JsonIgnore]
		public string displaydescription
        {
            get
            {
				if (description == null)
				{
					return filename;
				} else
				{
					return description;
				}
            }
        }

		[JsonIgnore]
		public double filesizedouble
		{
			get
			{
				// Parsed with the invariant culture, so "1.5" reads as 1.5 on any locale. Null or
				// text such as "Not given" yields 0.
				if (double.TryParse(filesize, NumberStyles.Float, CultureInfo.InvariantCulture, out double size))
				{
                    return size;
                }
				return 0;
			}
		}

		[JsonIgnore]
		public string filesizestring
		{
			get
			{
				// The "Not given" placeholder is shown as it is. Any other value gets an MB
				// suffix, so "2.4" becomes "2.4 MB".
				if (filesize != "Not given")
				{
					return filesize + " MB";
				}
				return filesize;
			}
		}

		[JsonIgnore]
		public string filenametrim
		{
			get
			{
				var returnvalue = string.Empty;
                if (!string.IsNullOrWhiteSpace(filename))
                {
					// Strips only an extension that matches filetype. With filetype dwg,
					// "door.dwg" gives "door", while "door.rfa" is kept whole.
					returnvalue = filename.EndsWith("." + filetype) ? filename.Substring(0, filename.LastIndexOf('.')) : filename;
				}
				return returnvalue;
			}
		}

		[JsonIgnore]
		public string fullfilename
        {
            get
            {
				var dateTimePadding = string.Empty;
				if (date != null)
				{
                    // date must match yyyy-MM-dd HH:mm:ss exactly, or ParseExact throws. The
                    // colons are rewritten as dashes, because colons are not allowed in Windows
                    // file names.
                    dateTimePadding = string.Format("{0:yyyy-MM-dd--HH-mm-ss}", DateTime.ParseExact(date, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                }

                // For example, "door", a date and filetype dwg give door-yyyy-MM-dd--HH-mm-ss.dwg.
                // With no date the result is "door-.dwg".
                return string.Format("{0}-{1}.{2}", filenametrim, dateTimePadding, filetype);
            }
        }

		[JsonIgnore]
		public bool isinshortlist { get; set; }

        [JsonIgnore]
        public FileStatus status { get; set; }

		[JsonIgnore]
		public string itemThumbnail
        {
            get
            {
				// thumbnail is appended directly to the current site address. With no current
				// site, only thumbnail is returned.
				return Queries.CurrentSite?.ToString() + thumbnail;
			}
        }
    }
}
