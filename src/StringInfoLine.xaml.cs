using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AtokPh
{
    /// <summary>
    /// 『StringInfoLine.xaml』の相互作用ロジック
    /// </summary>
    public partial class StringInfoLine : UserControl
    {
        public StringInfoLine()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The image is set when the line is loaded, with the DPI it is shown at, and again when
        /// that DPI changes.
        /// </summary>
        private void Image_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateHeadImage(VisualTreeHelper.GetDpi(HeadImage).PixelsPerInchX);
        }

        private void Image_DpiChanged(object sender, DpiChangedEventArgs e)
        {
            UpdateHeadImage(e.NewDpi.PixelsPerInchX);
        }

        /// <summary>
        /// Only Before and After items get an icon; candidates with IconType None keep whatever
        /// Source they already had.
        /// </summary>
        private void UpdateHeadImage(double aDpi)
        {
            if (DataContext is TextData)
            {
                var msi = (TextData)DataContext;
                if (msi.IconType == TextData.kIcon.Before)
                {
                    HeadImage.Source = new BitmapImage(ImageManager.GetPreferredImage("Before", aDpi));
                }
                else if (msi.IconType == TextData.kIcon.After)
                {
                    HeadImage.Source = new BitmapImage(ImageManager.GetPreferredImage("After", aDpi));
                }
            }
        }
    }
}
