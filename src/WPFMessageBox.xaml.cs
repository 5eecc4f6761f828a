/*
 * Shows a text, a title and a System.Drawing icon, converting the icon for WPF and blocking in
 * ShowDialog until OK hides the window.
 */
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

        public void showMessage(string text, string title, Icon icon) {
            this.textBox_text.Text = text;
            this.Title = title;
            using (System.Drawing.Bitmap bitmap = icon.ToBitmap())
                this.image_icon.Source = GetBitmapSource(bitmap);
            this.ShowDialog();
        }

        private BitmapSource GetBitmapSource(System.Drawing.Bitmap image) {
            // GetHbitmap creates a GDI handle that the managed Bitmap does not release, so it is
            // freed with DeleteObject once the BitmapSource is made.
            IntPtr hBitmap = image.GetHbitmap();
            BitmapSource bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            Utils.DeleteObject(hBitmap);
            return bitmapSource;
        }

        private void button_ok_Click(object sender, RoutedEventArgs e) {
            // Hiding the dialog ends the ShowDialog call in showMessage.
            this.Hide();
        }
	}
}
