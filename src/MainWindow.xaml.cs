using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace ICON_BIM_Desktop
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A window does not follow a link by itself: the feedback link opens in the browser.
        /// </summary>
        private void OpenLink(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
        }
    }
}
