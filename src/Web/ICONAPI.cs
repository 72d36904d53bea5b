/*
 * Every call sends through the shared WebServices.Client, whose cookies carry the session, to
 * addresses from Queries, so Queries.SetUris must run first. Sign-in calls go through Get and
 * Post, which use ThrowIfRefused to turn a 403 into HttpException("403") and other error statuses
 * into HttpRequestException. Session calls use GetAndHandleErrors, which reports a 401 or a
 * network failure to MainViewModel and returns default(T) for those and for cancellation.
 */
using GalaSoft.MvvmLight.Ioc;
using ICON_BIM_Desktop.Common;
using ICON_BIM_Desktop.Constants;
using ICON_BIM_Desktop.Model;
using ICON_BIM_Desktop.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace ICON_BIM_Desktop.Web
{
    /// <summary>
    /// The site's API calls. The sign-in calls throw HttpException("403") for a user the site
    /// refuses and let network failures through to DoSignIn; calls made in a session go through
    /// GetAndHandleErrors.
    /// </summary>
    public static class ICONAPI
    {
        public static Task<bool> SiteUsesSSO()
        {
            return Get<bool>(Queries.SiteSSO);
        }

        public static Task<bool> UserHasSSO(string email)
        {
            return Get<bool>(Queries.UserSSO.AddQuery("email", email));
        }

        public static Task<bool> SignIn(string email, string password)
        {
            return Post(Queries.SignIn, new Dictionary<string, string> { { "email", email }, { "password", password } });
        }

        public static Task<bool> SignInOid(string email, string oid, string customerId)
        {
            return Post(Queries.SignInOid, new Dictionary<string, string> { { "email", email }, { "oid", oid }, { "customerid", customerId } });
        }

        public static async Task SignOut()
        {
            (await WebServices.Client.PostAsync(Queries.SignOut, null)).Dispose();
        }

        public static Task<FullSearch> GetFullSearch()
        {
            return GetAndHandleErrors<FullSearch>(Queries.SearchOptions, CancellationToken.None);
        }

        /// <summary>
        /// Returns default(T) after telling the user why: a 401 means the session has ended, so the
        /// user is signed out; a network failure is reported; a cancellation is not.
        /// </summary>
        public static async Task<T> GetAndHandleErrors<T>(Uri uri, CancellationToken token)
        {
            try
            {
                using (HttpResponseMessage response = await WebServices.Client.GetAsync(uri, token))
                {
                    // This is checked before EnsureSuccessStatusCode, which would otherwise throw
                    // and show the network message instead of signing the user out.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        MainViewModel mainVM = SimpleIoc.Default.GetInstance<MainViewModel>();
                        mainVM.ShowMessageBox(ErrorMessages.SIGNED_OUT + Environment.NewLine + ErrorMessages.SIGN_IN_AGAIN);
                        mainVM.SignOut(false);
                        return default(T);
                    }
                    response.EnsureSuccessStatusCode();
                    // For a reference type such as FullSearch, callers get null on every handled
                    // failure and must check for it.
                    return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (OperationCanceledException)
            {
                // A token that is already cancelled ends here before any request result, with no
                // message shown.
                return default(T);
            }
            catch (HttpRequestException)
            {
                // This also catches EnsureSuccessStatusCode on other error statuses, such as 500,
                // so they show the same message as a lost connection.
                SimpleIoc.Default.GetInstance<MainViewModel>().ShowMessageBox(ErrorMessages.COULD_NOT_CONTACT_SERVER);
                return default(T);
            }
        }

        private static async Task<T> Get<T>(Uri uri)
        {
            // No token is passed, so a sign-in probe cannot be cancelled.
            using (HttpResponseMessage response = await WebServices.Client.GetAsync(uri))
            {
                ThrowIfRefused(response);
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
            }
        }

        /// <summary>
        /// True when the site starts a session, false when it turns the details down (401).
        /// </summary>
        private static async Task<bool> Post(Uri uri, Dictionary<string, string> form)
        {
            using (HttpResponseMessage response = await WebServices.Client.PostAsync(uri, new FormUrlEncodedContent(form)))
            {
                // Handled before ThrowIfRefused, because EnsureSuccessStatusCode would throw on
                // 401 instead of returning false.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return false;
                }
                ThrowIfRefused(response);
                return true;
            }
        }

        private static void ThrowIfRefused(HttpResponseMessage response)
        {
            // Checked before EnsureSuccessStatusCode so that a refused user is told apart from
            // other failures.
            if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                throw new HttpException("403");
            }
            response.EnsureSuccessStatusCode();
        }
    }
}
