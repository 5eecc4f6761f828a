/*
 * Lists routes 1 to items and publishes the choice through the static selectedRoute, which other
 * code reads after this window closes.
 */
using LanreMex;
using System.ComponentModel;
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LanreMex
{
    /// <summary>
    /// Interaction logic for RouteSelectWindow.xaml
    /// </summary>
    public partial class RouteSelectWindow : Window
    {
        /// <summary>
        /// Holds the zero-based index of the choice, for example 0 when "1" is picked, or 1000 if
        /// the window closed without OK.
        /// </summary>
        public static uint selectedRoute;

        private bool pressedOK = false;

        public RouteSelectWindow(Window owner, string layer, uint items)
        {
            this.Owner = owner;
            this.InitializeComponent();

            this.Title = layer + " - Select Route Number";

            for (uint i = 0; i < items; i++)
            {
                this.comboBox_routes.Items.Add(i + 1);
            }

            this.comboBox_routes.SelectedIndex = 0;

            selectedRoute = (uint)this.comboBox_routes.SelectedIndex;
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            this.pressedOK = true;

            this.Close();
        }

        private void comboBox_routes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectedRoute = (uint)this.comboBox_routes.SelectedIndex;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing by any path other than OK, including the title-bar button, leaves pressedOK
            // false.
            if (!this.pressedOK)
                selectedRoute = 1000;
        }
    }
}
