/*
 * Window that closes itself when its EyePositioningFlow data context raises CloseWindow.
 */
using System.Windows;
using Tobii.Configuration.ConfigurationFlows;

namespace Tobii.Configuration.EyePositioning
{
    /// <summary>
    /// Interaction logic for EyePositioningWindow.xaml
    /// </summary>
    public partial class EyePositioningWindow : Window
    {
        public EyePositioningWindow()
        {
            InitializeComponent();

            // Keeps the CloseWindow subscription on the current flow only. A DataContext of
            // another type would throw at the cast.
            DataContextChanged += (sender, args) =>
            {
                if (args.OldValue != null)
                {
                    ((EyePositioningFlow)args.OldValue).CloseWindow -= EyePositioningWindow_Close;
                }
                if (args.NewValue != null)
                {
                    ((EyePositioningFlow)args.NewValue).CloseWindow += EyePositioningWindow_Close;
                }
            };
        }

        private void EyePositioningWindow_Close(object sender, System.EventArgs e)
        {
            if (this.DataContext is EyePositioningFlow vm)
            {
                // The handler detaches itself before Close, so the window reacts to CloseWindow
                // only once.
                vm.CloseWindow -= EyePositioningWindow_Close;
            }
            Close();
        }
    }
}
