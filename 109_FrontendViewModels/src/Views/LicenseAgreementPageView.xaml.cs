using System;
using System.Windows.Controls;

namespace Frontend.Views
{
    public partial class LicenseAgreementPageView : UserControl
    {
        public LicenseAgreementPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the licence found at the link (a web address or a file path).
        /// </summary>
        public void LoadLicense(string link)
        {
            LicenseBrowser.Navigate(new Uri(link, UriKind.Absolute));
        }
    }
}
