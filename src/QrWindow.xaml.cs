/*
 * Decodes a byte array passed to the constructor into a bitmap and shows it in the window's image
 * control; the close button shuts the window.
 */
using System.IO;

namespace SAT_IP_Transcoder
{
    using System.Windows;
    using System.Windows.Media.Imaging;
    /// <summary>
    /// Interaction logic for QrWindow.xaml
    /// </summary>
    public partial class QrWindow : Window
    {
        public QrWindow(byte[] qrCodeBytes)
        {
            InitializeComponent();
            this.ImgQrCode.Source = this.LoadImage(qrCodeBytes);
        }

        private BitmapImage LoadImage(byte[] imageData)
        {
            // Null or empty data yields no image source.
            if (imageData == null || imageData.Length == 0) return null;
            var image = new BitmapImage();
            using (var mem = new System.IO.MemoryStream(imageData))
            {
                mem.Position = 0;
                image.BeginInit();
                image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                // OnLoad decodes the whole stream inside EndInit, so the bitmap stays usable after
                // the using block disposes the stream.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = null;
                image.StreamSource = mem;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
