using System;
using System.Windows;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Core.Views
{
   // A minimal window that does not show since it is 1 px in size, has no border etc.

   public class MainApplicationWindow : Window
   {
      /// <summary>
      /// One pixel, borderless, transparent, not activated and absent from the taskbar, so it can
      /// exist as the main window without being seen or taking focus.
      /// </summary>
      public MainApplicationWindow()
      {
         Title = "Main Application Window";
         Width = 1;
         Height = 1;
         WindowStyle = WindowStyle.None;
         AllowsTransparency = true;
         ShowInTaskbar = false;
         ShowActivated = false;
         Background = null;
         IsHitTestVisible = false;
      }

      protected override void OnClosed(EventArgs e)
      {
         this.LogInfo("Main application window was closed");
         base.OnClosed(e);
      }
   }
}
