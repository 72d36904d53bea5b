/*
 * Registers the main and settings view models in the MVVM Light container and exposes each as a
 * property resolved through the common service locator.
 */
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;

namespace ICON_BIM_Desktop.ViewModel
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            // The provider must be set before either property resolves an instance, which the
            // constructor ensures.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<SettingsViewModel>();
        }

        public MainViewModel Main => ServiceLocator.Current.GetInstance<MainViewModel>();
        public SettingsViewModel Settings => ServiceLocator.Current.GetInstance<SettingsViewModel>();

        public static void Cleanup()
        {
        }
    }
}
