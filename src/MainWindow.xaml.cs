/*
 * The main window collects a mod folder, an output folder, a set of maps and several option flags,
 * and copies each choice into the shared OverviewHelper. The controls unlock in order. Choosing a
 * mod folder fills the map list and enables the options and the output group. Choosing an output
 * folder enables the map group, and changing the map selection enables Run. Run rebuilds the
 * progress window, checks the output and the selected maps through the helper, and then shows that
 * window modally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

using Ookii.Dialogs.Wpf;


namespace LanreMex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the folders, flags and progress window that every handler writes into and
        /// button_run_Click relies on.
        /// </summary>
        internal OverviewHelper overviewHelper;

        public MainWindow()
        {
            // The progress window is created here so that main_Closing and button_run_Click can
            // call Close on it even if Run was never pressed; without it those calls would hit a
            // null reference.
            ProgressWindow prog = new ProgressWindow(this);
            overviewHelper = new OverviewHelper();
            overviewHelper.progress = prog;
            overviewHelper.progressMethods = new ProgressMethods(prog);
            
            this.InitializeComponent();
            
        }


        private void WindowLoaded(Object sender, RoutedEventArgs e)
        {

            // Runs on Loaded because ActualWidth and ActualHeight are only known after layout. For
            // example, a work area 1920 wide and a window 800 wide give Left = 560.
            this.Left = (SystemParameters.WorkArea.Width - this.ActualWidth) / 2;
            this.Top = (SystemParameters.WorkArea.Height - this.ActualHeight) / 2; 
        }

        private void button_modDir_Click(object sender, RoutedEventArgs e)
        {
            VistaFolderBrowserDialog dlg = new VistaFolderBrowserDialog();
            dlg.Description = "Select a mod folder";
            // GetValueOrDefault turns a null result into false, so cancelling the dialog leaves
            // the text box and the helper unchanged.
            if (dlg.ShowDialog(this).GetValueOrDefault())
            {
                textBox_modDir.Text = dlg.SelectedPath;
                textBox_modDir.Focus();
                textBox_modDir.Select(textBox_modDir.GetLineLength(0), textBox_modDir.GetLineLength(0));
                overviewHelper.modDir = textBox_modDir.Text;

                //Read the maps directory, output acceptable maps to listBox_maps
                if (overviewHelper.getMaps(listBox_maps)){

                    this.groupBox_outputDir.IsEnabled = true;

                    this.checkBox_cptext.IsEnabled = true;
                    this.checkBox_routes.IsEnabled = true;
                    this.checkBox_checkRoutes.IsEnabled = true;
                    // Select route is enabled only when Routes is already checked, the same rule
                    // checkBox_routes_Click keeps.
                    if(checkBox_routes.IsChecked.Value) this.checkBox_selectRoute.IsEnabled = true;
                    this.checkBox_galleryStyle.IsEnabled = true;
                    this.checkBox_useZips.IsEnabled = true;
                    this.checkBox_drawCA.IsEnabled = true;
                    this.checkBox_zoomMinimap.IsEnabled = true;
                }

            }
        }

        private void button_outputDir_Click(object sender, RoutedEventArgs e)
        {
            VistaFolderBrowserDialog dlg = new VistaFolderBrowserDialog();
            dlg.Description = "Select the output folder";
            if (dlg.ShowDialog(this).GetValueOrDefault())
            {
                textBox_outputDir.Text = dlg.SelectedPath;
                textBox_outputDir.Focus();
                textBox_outputDir.Select(textBox_outputDir.GetLineLength(0), textBox_outputDir.GetLineLength(0));
                overviewHelper.outputDir = textBox_outputDir.Text;

                // The map group becomes available only after an output folder is chosen.
                this.groupBox_maps.IsEnabled = true;
            }

        }

        private void main_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Also closes the progress window and its message box when the main window closes.
            overviewHelper.progress.Close();
            overviewHelper.progress.messageBox.Close();
        }


        private void listBox_maps_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection change enables Run, including one made by Select none, so
            // getSelectedMaps in button_run_Click is what checks the selection itself.
            this.button_run.IsEnabled = true;
        }

        private void button_mapsSelectAll_Click(object sender, RoutedEventArgs e)
        {
            listBox_maps.SelectAll();
            listBox_maps.Focus();
        }

        private void button_mapsSelectNone_Click(object sender, RoutedEventArgs e)
        {
            // Setting SelectedIndex to -1 clears every selected item in the list.
            listBox_maps.SelectedIndex = -1;
            listBox_maps.Focus();
        }

        private void checkBox_cptext_Click(object sender, RoutedEventArgs e)
        {
            overviewHelper.cpNames = checkBox_cptext.IsChecked.Value;
            // Point names and route checking exclude each other, so checking this box clears
            // checkRoutes in both the UI and the helper.
            if (overviewHelper.cpNames)
            {
                this.checkBox_checkRoutes.IsChecked = false;
                overviewHelper.checkRoutes = false;
            }
        }

        private void checkBox_routes_Click(object sender, RoutedEventArgs e)
        {
            overviewHelper.routes = checkBox_routes.IsChecked.Value;
            // Turning routes on clears route checking, and turning it off also clears
            // selectRoutes, so no stale select flag stays set while its box is disabled.
            if (overviewHelper.routes)
            {
                this.checkBox_checkRoutes.IsChecked = false;
                overviewHelper.checkRoutes = false;

                this.checkBox_selectRoute.IsEnabled = true;
            }
            else
            {
                this.checkBox_selectRoute.IsEnabled = false; 
                this.checkBox_selectRoute.IsChecked = false;
                overviewHelper.selectRoutes = false;
            }
        }

        private void checkBox_selectRoute_Click(object sender, RoutedEventArgs e)
        {
            overviewHelper.selectRoutes = checkBox_selectRoute.IsChecked.Value;
        }

        /// <summary>
        /// Route checking excludes point names and route drawing. Turning it on clears both boxes,
        /// Select routes and their flags so the UI and overviewHelper stay in step.
        /// </summary>
        private void checkBox_checkRoutes_Click(object sender, RoutedEventArgs e)
        {
            overviewHelper.checkRoutes = checkBox_checkRoutes.IsChecked.Value;
            if (overviewHelper.checkRoutes)
            {
                this.checkBox_cptext.IsChecked = false;
                this.checkBox_routes.IsChecked = false;
                overviewHelper.cpNames = false;
                overviewHelper.routes = false;

                this.checkBox_selectRoute.IsEnabled = false;
                this.checkBox_selectRoute.IsChecked = false;
                overviewHelper.selectRoutes = false;
            }
        }

        private void checkBox_galleryStyle_Click(object sender, RoutedEventArgs e)
        {
            overviewHelper.galleryStyle = checkBox_galleryStyle.IsChecked.Value;
        }

        private void checkBox_useZips_Click(object sender, RoutedEventArgs e)
        {
            overviewHelper.useZips = checkBox_useZips.IsChecked.Value;
        }

        private void checkBox_drawCA_Click(object sender, RoutedEventArgs e)
        {
            overviewHelper.drawCA = checkBox_drawCA.IsChecked.Value;
        }

        private void checkBox_zoomMinimap_Click(object sender, RoutedEventArgs e)
        {
            overviewHelper.zoomMinimap = checkBox_zoomMinimap.IsChecked.Value;
        }

        private void button_run_Click(object sender, RoutedEventArgs e)
        {
            // A closed WPF window cannot be shown again, so each run closes the old window and
            // builds a new ProgressWindow and a ProgressMethods bound to it.
            overviewHelper.progress.Close();

            overviewHelper.progress = new ProgressWindow(this);
            overviewHelper.progressMethods = new ProgressMethods(overviewHelper.progress);            
            
            // The && short-circuits, so getSelectedMaps only runs after checkOutput succeeds, and
            // nothing is shown unless both return true.
            if (overviewHelper.checkOutput() && overviewHelper.getSelectedMaps(listBox_maps)) {
                // Run stays disabled while ShowDialog blocks and is enabled again once the
                // progress window closes.
                this.button_run.IsEnabled = false;

                // Uses the mainWindow the progress window was built with, which is this window.
                overviewHelper.progress.Owner = overviewHelper.progress.mainWindow;
                overviewHelper.progress.ShowDialog();

                this.button_run.IsEnabled = true;
            }
        }

    }
}

namespace Ookii.Dialogs.Wpf.Interop
{
    /// <summary>
    /// Wraps a single Win32Resources over comdlg32.dll and converts the enum ids to uint for its
    /// lookups.
    /// </summary>
    internal static class ComDlgResources
    {
        private static Win32Resources _resources = new Win32Resources("comdlg32.dll");

        /// <summary>
        /// Each value is a string resource id that is passed to the loader as uint.
        /// </summary>
        public enum ComDlgResourceId
        {
            OpenButton = 370,
            Open = 384,
            FileNotFound = 391,
            CreatePrompt = 402,
            ReadOnly = 427,
            ConfirmSaveAs = 435
        }

        public static string LoadString(ComDlgResourceId id)
        {
            return _resources.LoadString((uint)id);
        }

        public static string FormatString(ComDlgResourceId id, params string[] args)
        {
            // The args fill the placeholders in the string loaded for id.
            return _resources.FormatString((uint)id, args);
        }
    }
}
