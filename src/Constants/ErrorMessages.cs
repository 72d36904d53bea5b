/*
 * User-facing texts for sign-in and session failures, kept as constants so every caller shares the
 * same wording.
 */
namespace ICON_BIM_Desktop.Constants
{
    public class ErrorMessages
    {
        #region Authorisation

        public const string CHECK_USERNAME_PASSWORD = "Sign in failed. Please check your Username and Password and try again.";
        public const string CHECK_SITE_INTERNET_CONNECTION = "Sign in failed. Please check the Site and ensure you have an active internet connection.";
        /// <summary>
        /// These two point the user to company-account sign-in, or report that the site does not
        /// offer it.
        /// </summary>
        public const string SIGN_IN_COMPANY = "Sign in failed. Please use the 'Sign in with your company account' button";
        public const string COMPANY_SIGN_IN_NOT_ENABLED = "Sign in failed. Site not configured for company account sign-in.";
        public const string COULD_NOT_CONTACT_SERVER = "Could not contact the server, please check your internet connection and try again.";
        /// <summary>
        /// Explains a forced sign-out after the account signs in elsewhere. SIGN_IN_AGAIN below
        /// gives the follow-up prompt.
        /// </summary>
        public const string SIGNED_OUT = "You have signed in on another device and have been signed out of this one.";
        public const string SIGN_IN_AGAIN = "Please sign in again if you wish to use IxreZa CAD File Library on this device.";

        #endregion Authorisation
    }
}
