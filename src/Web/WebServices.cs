using System.Net;
using System.Net.Http;

namespace ICON_BIM_Desktop.Web
{
    /// <summary>
    /// Owns the one HttpClient that ICONAPI and FileHandler send through; its cookies carry the
    /// site's session.
    /// </summary>
    public class WebServices
    {
        public WebServices()
        {
            Client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        }

        internal static HttpClient Client { get; private set; }
    }
}
