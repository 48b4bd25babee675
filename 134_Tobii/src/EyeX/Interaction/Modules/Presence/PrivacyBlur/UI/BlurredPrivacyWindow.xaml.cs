/*
 * WPF window that loads its XAML-defined content, then makes the notification grid visible once
 * that content has first rendered.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace Tobii.EyeX.Interaction.Modules.Presence.PrivacyBlur.UI
{
  public partial class BlurredPrivacyWindow : Window
  {
    /// <summary>
    /// Creates an instance of <see cref="BlurredPrivacyWindow"/>
    /// </summary>
    public BlurredPrivacyWindow()
    {
      InitializeComponent();
    }

    #region Overrides

    protected override void OnContentRendered(EventArgs e)
    {
      // Setting visibility here shows the grid only after the window's content has been drawn.
      NotificationGrid.Visibility = Visibility.Visible;
      // The base call raises the ContentRendered event for any subscribers.
      base.OnContentRendered(e);
    }

    #endregion
  }
}
