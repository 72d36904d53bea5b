/*
 * Appends one URL-encoded key=value pair to a URI's query string and keeps any query already
 * present.
 */
using System;
using System.Net;

namespace ICON_BIM_Desktop.Common
{
    public static class Extensions
    {
        public static Uri AddQuery(this Uri uri, string key, string value)
        {
            var ub = new UriBuilder(uri);
            var encodedQuery = WebUtility.UrlEncode(key) + "=" + WebUtility.UrlEncode(value);
            // UriBuilder.Query includes its leading '?', which is stripped before joining with
            // '&'. For example, ?a=1 plus key b and value 2 gives a=1&b=2.
            if (ub.Query != null && ub.Query.Length > 1)
            {
                ub.Query = ub.Query.Substring(1) + "&" + encodedQuery;
            }
            else
            {
                ub.Query = encodedQuery;
            }
            return ub.Uri;
        }
    }
}
