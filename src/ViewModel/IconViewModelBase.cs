/*
 * Base view model that raises property-change notifications on the UI thread and provides a shared
 * sign-out routine. Sign-out marks the app signed out, optionally erases stored credentials, signs
 * out through the web API, and has the MainViewModel from the default SimpleIoc container clean up
 * and show the login view. Sign-out is also exposed as a bindable command whose bool parameter
 * chooses whether settings are wiped.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Threading;
using ICON_BIM_Desktop.Properties;
using ICON_BIM_Desktop.Web;
using System.Runtime.CompilerServices;
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace ICON_BIM_Desktop.ViewModel
{
    public class IconViewModelBase : ViewModelBase
    {
        private RelayCommand<bool> signOutCommand;
        private bool rememberChecked = true;
        public IconViewModelBase()
        {

        }

        /// <summary>
        /// The caller's member name fills propertyName, so a property setter can call this with no
        /// argument. Nothing is raised in design mode; otherwise the event is raised directly when
        /// already on the UI thread, or queued to it.
        /// </summary>
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (!IsInDesignMode)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(delegate
                {
                    RaisePropertyChanged(propertyName);
                });
            }
        }



        public void SignOut(bool RemoveSettings)
        {
            App.IsSignedIn = false;
            var mainVM = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<MainViewModel>();

            // Only this branch touches persisted settings: credentials and site are blanked, then
            // saved to disk, and the main view model's bound fields are cleared to match.
            if (RemoveSettings)
            {
                Properties.Settings.Default.UserEmail = string.Empty;
                Properties.Settings.Default.UserPassword = string.Empty;
                ICON_BIM_Desktop.Properties.Settings.Default.UserSite = string.Empty;
                Properties.Settings.Default.Save();
                mainVM.Site = string.Empty;
                mainVM.Email = string.Empty;
                mainVM.Password = string.Empty;
            }

            Web.ICONAPI.SignOut();
            mainVM.SignOutCleanUp();
            mainVM.LoginVisibility = true;

        }

        public void ShowMessageBox(string message)
        {
            MessageBox.Show(message);
        }

        public RelayCommand<bool> SignOutCommand
        {
            get
            {
                // The command is created on first access and then cached; its bound parameter
                // becomes RemoveSettings.
                return signOutCommand ?? (signOutCommand = new RelayCommand<bool>(x =>
                {
                    SignOut(x);
                }));
            }
        }

        public bool RememberChecked
        {
            get
            {
                return rememberChecked;
            }
            set
            {
                // Notification is raised only on an actual change.
                if (value != rememberChecked)
                {
                    rememberChecked = value;
                    NotifyPropertyChanged();
                }
            }
        }

    }

}
