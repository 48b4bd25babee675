using System.Windows;

namespace Tobii.EyeX.Troubleshoot.Views
{
    /// <summary>
    /// Interaction logic for CustomerSupportView.xaml
    /// </summary>
    public partial class CustomerSupportView
    {
        /// <summary>
        /// All bindings come from Caliburn.Micro naming conventions, so x:Name values must match
        /// the view-model members.
        /// </summary>
        public CustomerSupportView()
        {
            InitializeComponent();
        }
    }
}
