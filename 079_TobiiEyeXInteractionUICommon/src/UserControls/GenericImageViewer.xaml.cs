/*
 * Shows an image, chosen by the ImagePath dependency property, in a WPF user control. The image is
 * loaded once, when the control initializes. LoadImage puts the file into TheImage as a bitmap.
 * Pack URIs, missing files and load exceptions fall back to GetDefaultIcon, which loads a bundled
 * icon. Files ending in .svg leave the image without a source.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.UI.Common.UserControls
{
    public partial class GenericImageViewer : UserControl
    {
        /// <summary>
        /// FileInfo resolves this relative path against the process's current directory, not the
        /// assembly's folder.
        /// </summary>
        private const string DefaultIconPath = "./Assets/Extensions/Default Icon.png";

        /// <summary>
        /// Identifies the <see cref="GenericImageViewer.ImagePath"/> dependency property
        /// </summary>
        public static readonly DependencyProperty ImagePathProperty =
            DependencyProperty.Register("ImagePath", typeof (string), typeof (GenericImageViewer), null);
        
        /// <summary>
        /// Path to an image.
        /// </summary>
        public string ImagePath
        {
            get { return (string) GetValue(ImagePathProperty); }
            set { SetValue(ImagePathProperty, value); }
        }

        /// <inheritdoc />
        protected override void OnInitialized(System.EventArgs e)
        {
            // InitializeComponent must run before LoadImage so that TheImage exists when its
            // Source is set.
            InitializeComponent();

            base.OnInitialized(e);

            LoadImage();
        }

        private void LoadImage()
        {
            // A null, empty or whitespace path leaves the image blank and does not load the
            // default icon.
            if (string.IsNullOrWhiteSpace(ImagePath))
            {
                return;
            }

            try
            {
                // Pack URIs are never resolved here; they always show the default icon.
                if (ImagePath.StartsWith("pack://"))
                {
                    GetDefaultIcon();
                    return;
                }

                FileInfo file = new FileInfo(ImagePath);
                if (!file.Exists)
                {
                    GetDefaultIcon();
                    return;
                }

                // The comparison is case-sensitive, so ".SVG" takes the bitmap branch.
                switch (file.Extension)
                {
                    case ".svg":
                        break;
                    default:
                        // FullName gives the absolute path that UriKind.Absolute needs.
                        TheImage.Source = new BitmapImage(new System.Uri(file.FullName, System.UriKind.Absolute));
                        break;
                }
            }
            catch (System.Exception exception)
            {
                // The exception is logged and the default icon is shown instead.
                this.LogError(string.Format("LoadImage: Exception occurred when loading image {0}", ImagePath), exception);
                GetDefaultIcon();
            }
        }

        private void GetDefaultIcon()
        {
            try
            {
                FileInfo file = new FileInfo(DefaultIconPath);
                if (!file.Exists)
                {
                    // If the default icon is missing, Source keeps whatever value it already had.
                    return;
                }

                switch (file.Extension)
                {
                    case ".svg":
                        break;
                    default:
                        this.TheImage.Source = new BitmapImage(new System.Uri(string.Format("{0}\\{1}", file.DirectoryName, file.Name), System.UriKind.Absolute));
                        break;
                }
            }
            catch (System.Exception exception)
            {
                // Errors are only logged, so a failed default leaves the image unchanged.
                this.LogError("LoadImage - GetDefaultIcon: Exception occurred when loading default image ./Assets/Extensions/Default Icon.png", exception);
            }
        }
    }
}
