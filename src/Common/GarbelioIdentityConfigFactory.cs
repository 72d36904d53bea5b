using ICON_BIM_Desktop.Model;
using System;
using System.Configuration;

namespace ICON_BIM_Desktop.Common
{
    public static class GarbelioIdentityConfigFactory
    {
        /// <summary>
        /// Fetches the Garbelio Identity Service configuration settings for a given web Site.
        /// </summary>
        /// <param name="siteUrl">URL string of the site in question</param>
        /// <returns>Instance of <see cref="GarbelioIdentityServiceAuthConfiguration"/></returns>
        public static GarbelioIdentityServiceAuthConfiguration Get(string siteUrl)
        {
            // Any site URL containing ".cloud" anywhere, in any case, reads keys such as
            // "Demo:scope"; all other sites read "Prod:" keys. A null siteUrl throws.
            var env = (siteUrl.IndexOf(".cloud", StringComparison.OrdinalIgnoreCase) >= 0) ? "Demo" : "Prod";
            return new GarbelioIdentityServiceAuthConfiguration()
            {
                client_id = ConfigurationManager.AppSettings[env + ":client_id"],
                tenant_id = ConfigurationManager.AppSettings[env + ":tenant_id"],
                policy = ConfigurationManager.AppSettings[env + ":policy"],
                scope = ConfigurationManager.AppSettings[env + ":scope"],
                rootUrl = ConfigurationManager.AppSettings[env + ":rootUrl"],
                destinationUrl = ConfigurationManager.AppSettings[env + ":destinationUrl"]
            };
        }
    }
}
