namespace ICON_BIM_Desktop.Model
{
    /// <summary>
    /// Filled from appSettings by GarbelioIdentityConfigFactory; any property whose key is missing
    /// stays null.
    /// </summary>
    public class GarbelioIdentityServiceAuthConfiguration
    {
        public string client_id { get; set; }
        public string tenant_id { get; set; }
        public string policy { get; set; }
        public string scope { get; set; }
        public string rootUrl { get; set; }
        public string destinationUrl { get; set; }
    }
}
