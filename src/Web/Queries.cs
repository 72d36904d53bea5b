using System;

namespace ICON_BIM_Desktop.Web
{
    /// <summary>
    /// The site's addresses; SetUris makes them absolute for the site being signed in to.
    /// </summary>
    public static class Queries
    {
        public static Uri CurrentSite { get; private set; }
        public static Uri SiteSSO { get; private set; }
        public static Uri UserSSO { get; private set; }
        public static Uri SignIn { get; private set; }
        public static Uri SignInOid { get; private set; }
        public static Uri SignOut { get; private set; }
        public static Uri SearchOptions { get; private set; }
        public static Uri FullSearch { get; private set; }
        public static Uri Feedback { get; private set; }

        /// <summary>
        /// Throws UriFormatException when site is not an absolute address.
        /// </summary>
        public static void SetUris(string site)
        {
            CurrentSite = new Uri(site);
            SiteSSO = new Uri(CurrentSite, "api/sitesso");
            UserSSO = new Uri(CurrentSite, "api/usersso");
            SignIn = new Uri(CurrentSite, "api/signin");
            SignInOid = new Uri(CurrentSite, "api/signinoid");
            SignOut = new Uri(CurrentSite, "api/signout");
            SearchOptions = new Uri(CurrentSite, "api/searchoptions");
            FullSearch = new Uri(CurrentSite, "api/search");
            Feedback = new Uri(CurrentSite, "feedback");
        }
    }
}
