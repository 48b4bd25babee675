/*
 * A modal yes/no confirmation window that reports the choice through DialogResult: Yes gives true
 * and No gives false, and each then closes the window. When QuavaRiaHelper.UseQuavaRia is set and
 * QuavaRia exists, the buttons are wired through QuavaRia activate handlers. Otherwise they use
 * plain Click handlers, and the activate handlers are removed again on unload.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Tobii.UpdateNotifier.Presentation
{
    /// <summary>
    /// Interaction logic for ConfirmDialog.xaml
    /// </summary>
    public partial class ConfirmDialog : Window
    {
        /// <summary>
        /// Creates a new instance of <see cref="ConfirmDialog"/>.
        /// </summary>
        public ConfirmDialog()
        {
            InitializeComponent();

            // Runs after InitializeComponent because _dialogBorder is only assigned there;
            // matching versions get rounded top corners only.
            if ( Environment.OSVersion.Version.Major <= 6 && Environment.OSVersion.Version.Minor <= 1 )
            {
                _dialogBorder.CornerRadius = new CornerRadius(8,8,0,0);
            }

            Loaded += (s, e) =>
                          {
                              if (Application.QuavaRiaHelper.UseQuavaRia)
                              {
                                  if(Application.QuavaRia!=null)
                                  {
                                      Application.QuavaRia.SetIsInteractionRegion(_buttonYes);
                                      Application.QuavaRia.SetIsInteractionRegion(_buttonNo);

                                      Application.QuavaRia.AddActivateHandler(_buttonYes, YesClick);
                                      Application.QuavaRia.AddActivateHandler(_buttonNo, NoClick);
                                  }
                              }
                              else
                              {
                                  _buttonYes.Click += YesClick;
                                  _buttonNo.Click += NoClick;
                              }
                          };

            // Mirrors the QuavaRia branch of Loaded and removes the same two activate handler
            // delegates that it added.
            Unloaded += (s, e) =>
                            {
                                if (Application.QuavaRiaHelper.UseQuavaRia)
                                {
                                    if (Application.QuavaRia != null)
                                    {
                                        Application.QuavaRia.RemoveActivateHandler(_buttonYes, YesClick);
                                        Application.QuavaRia.RemoveActivateHandler(_buttonNo, NoClick);
                                    }
                                }
                            };
        }

        /// <summary>
        /// Sets the owner and resizes window to same size.
        /// </summary>
        public new Window Owner
        {
            get { return base.Owner; }
            set
            {
                // The dialog is resized only for a non-null owner, so clearing the owner leaves
                // the current size unchanged.
                base.Owner = value;
                if (value!=null)
                {
                    Width = Owner.Width;
                    Height = Owner.Height;
                }
            }
        }

        private void YesClick(object sender, RoutedEventArgs e)
        {
            // With true, the caller's ShowDialog returns true; NoClick below returns false in the
            // same way.
            DialogResult = true;
            Close();
        }

        private void NoClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
