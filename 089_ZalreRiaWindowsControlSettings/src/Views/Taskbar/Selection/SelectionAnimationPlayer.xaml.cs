/*
 * Wraps a MediaElement named AnimationControl so that a bound IsPlaying flag drives playback.
 * Setting the flag true restarts the clip from its beginning and setting it false stops it, while
 * each end of the clip rewinds and plays again for as long as the flag stays true, giving a loop.
 * Media events report back to a SelectionViewModel found in the DataContext. CanPlayAnimation is
 * enabled when media opens and disabled, after logging, when it fails.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZalreRia.SharedComponents.Logging;
using ZalreRia.WindowsControl.Settings.ViewModels.Taskbar;

namespace ZalreRia.WindowsControl.Settings.Views.Taskbar.Selection
{
    /// <summary>
    /// Interaction logic for SelectionAnimationPlayer.xaml
    /// 
    /// This custom media player customizes the existing media player control required for the settings
    /// to behave as designed.
    /// </summary>
    public partial class SelectionAnimationPlayer
    {
        private static readonly DependencyProperty AnimationPathProperty = DependencyProperty.Register(
            "AnimationPath", typeof(string), typeof(SelectionAnimationPlayer), new FrameworkPropertyMetadata(
                null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Only IsPlaying has a change callback; AnimationPath changes do not touch playback here.
        /// </summary>
        private static readonly DependencyProperty IsPlayingProperty = DependencyProperty.Register(
            "IsPlaying", typeof (bool), typeof (SelectionAnimationPlayer), new PropertyMetadata(false,
                PropertyChangedCallback));

        public SelectionAnimationPlayer()
        {
            InitializeComponent();
            // Manual behaviour is required for Play and Stop to be called from code. It also keeps
            // the element from starting or stopping on its own when loaded or unloaded.
            AnimationControl.LoadedBehavior = MediaState.Manual;
            AnimationControl.UnloadedBehavior = MediaState.Manual;
            AnimationControl.MediaOpened += AnimationControlOnMediaOpened;
            AnimationControl.MediaEnded += AnimationControlOnMediaEnded;
            AnimationControl.MediaFailed += AnimationControlOnMediaFailed;
        }

        public string AnimationPath
        {
            get { return (string) GetValue( AnimationPathProperty ); }
            set { SetValue( AnimationPathProperty, value ); }
        }

        public bool IsPlaying
        {
            get { return (bool) GetValue( IsPlayingProperty ); }
            set { SetValue( IsPlayingProperty, value ); }
        }

        private static void PropertyChangedCallback( 
            DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args )
        {
            var player = dependencyObject as SelectionAnimationPlayer;
            if ( player == null )
            {
                return;
            }

            if ( player.IsPlaying )
            {
                // Calling Stop before Play rewinds to the start, so setting IsPlaying to true
                // begins the clip from its first frame.
                player.AnimationControl.Stop();
                player.AnimationControl.Play();
            }
            else
            {
                player.AnimationControl.Stop();
            }
        }

        private void AnimationControlOnMediaEnded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (IsPlaying)
            {
                // Rewinding the position before Play makes the clip loop for as long as IsPlaying
                // stays true.
                AnimationControl.Position = TimeSpan.Zero;
                AnimationControl.Play();
            }
        }

        private void AnimationControlOnMediaFailed(object sender, ExceptionRoutedEventArgs exceptionRoutedEventArgs)
        {
            Log.Error("Animation player media failed", exceptionRoutedEventArgs.ErrorException);
            // If the DataContext is not a SelectionViewModel, the failure is only logged.
            var selectionViewModel = DataContext as SelectionViewModel;
            if (selectionViewModel != null)
            {
                selectionViewModel.CanPlayAnimation = false;
            }
        }

        private void AnimationControlOnMediaOpened(object sender, RoutedEventArgs routedEventArgs)
        {
            var selectionViewModel = DataContext as SelectionViewModel;
            if (selectionViewModel != null)
            {
                selectionViewModel.CanPlayAnimation = true;
            }
        }
    }
}
