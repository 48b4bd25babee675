/*
 * User control that turns an invocation, from a click or a gaze event, into a call of a bound
 * command that carries the control's AnimationPath. Three dependency properties let XAML bind the
 * command, the path and a gaze-awareness flag. OnInvoked checks the gaze state and then runs the
 * command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tobii.Interaction.Wpf;

namespace ZalreRia.WindowsControl.Settings.Views.Taskbar.Selection
{
    /// <summary>
    /// Interaction logic for SelectionAnimationTriggerControl.xaml
    /// </summary>
    public partial class SelectionAnimationTriggerControl : UserControl
    {
        private static readonly DependencyProperty InvokedCommandProperty =
            DependencyProperty.Register("InvokedCommand", typeof(ICommand), typeof(SelectionAnimationTriggerControl), new PropertyMetadata(null));
        /// <summary>
        /// AnimationPath binds two-way by default, so a binding pushes changes back to its source
        /// without setting Mode.
        /// </summary>
        private static readonly DependencyProperty AnimationPathProperty =
            DependencyProperty.Register("AnimationPath", typeof(string), typeof(SelectionAnimationTriggerControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// Defaults to true when XAML leaves it unset.
        /// </summary>
        private static readonly DependencyProperty IsGazeAwareProperty =
            DependencyProperty.Register("IsGazeAware", typeof(bool), typeof(SelectionAnimationTriggerControl), new PropertyMetadata(true));

        public SelectionAnimationTriggerControl()
        {
            InitializeComponent();
        }

        public string AnimationPath
        {
            get { return (string) GetValue(AnimationPathProperty); }
            set { SetValue(AnimationPathProperty, value); }
        }

        public bool IsGazeAware
        {
            get { return (bool)GetValue(IsGazeAwareProperty); }
            set { SetValue(IsGazeAwareProperty, value); }
        }

        public ICommand InvokedCommand
        {
            get { return (ICommand)GetValue(InvokedCommandProperty); }
            set { SetValue(InvokedCommandProperty, value); }
        }

        private void OnInvoked(object sender, RoutedEventArgs e)
        {
            // Only gaze-change events are filtered: when one reports that gaze has left, nothing
            // runs, while any other routed event passes straight through.
            HasGazeChangedRoutedEventArgs hasGazeChangedEventArgs = e as HasGazeChangedRoutedEventArgs;
            if (hasGazeChangedEventArgs != null && !hasGazeChangedEventArgs.HasGaze)
            {
                return;
            }

            if (InvokedCommand != null)
            {
                // The command gets the path as its parameter; when no command is bound, the
                // invocation is ignored.
                InvokedCommand.Execute(AnimationPath);
            }
        }
    }
}
