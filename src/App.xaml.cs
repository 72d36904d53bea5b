using GalaSoft.MvvmLight.Threading;
using System.Windows;

namespace ICON_BIM_Desktop
{
    public partial class App : Application
    {
        public App()
        {
            // Every NotifyPropertyChanged goes through DispatcherHelper.
            DispatcherHelper.Initialize();
        }

        public static bool IsSignedIn { get; set; }
    }
}
