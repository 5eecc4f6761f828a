using System.Drawing;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LanreMex {
	/// <summary>
	/// Interaction logic for WPFMessageBox.xaml
	/// </summary>
	public partial class WPFMessageBox : Window {
		public WPFMessageBox() {
			this.InitializeComponent();
		}

        /// <summary>
        /// Modal; blocks until the window is hidden by OK or closed.
        /// </summary>
        public void showMessage(string text, string title, Icon icon) {
            this.textBox_text.Text = text;
            this.Title = title;
            // The GDI bitmap handle returned by GetHbitmap is never released, so each call holds
            // one handle until the process exits.
            this.image_icon.Source = GetBitmapSource(icon.ToBitmap());
            this.ShowDialog();
        }

        private BitmapSource GetBitmapSource(System.Drawing.Bitmap _image) {
            System.Drawing.Bitmap image = _image;
            BitmapSource bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(image.GetHbitmap(), IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            return bitmapSource;
        }

        private void button_ok_Click(object sender, RoutedEventArgs e) {
            // OK hides the window instead of closing it, which ends ShowDialog while the window
            // itself stays alive.
            this.Hide();
        }
	}
}
