/*
 * Shows an overview run and also starts it. When the window loads, a BackgroundWorker calls the
 * main window's OverviewHelper.generate, which reports back through the public update methods. The
 * window keeps its own count of finished steps for the bar, the percent label and the taskbar. It
 * also runs a one-second timer for elapsed time and a second one that counts down an estimate
 * refreshed after each map. Closing during a run sets the helper's cancelling flag, and
 * setComplete replaces the bar with a link to the output folder.
 */
using LanreMex.Properties;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shell;
using System.Windows.Documents;
using System.Diagnostics;

namespace LanreMex
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window
    {
        /// <summary>
        /// current and max mirror the bar so the percent label and taskbar value can be worked out
        /// from them.
        /// </summary>
        uint current;
        uint max;
        /// <summary>
        /// Recent per-map durations in milliseconds. A slot holding zero counts as empty.
        /// </summary>
        double[] timeArray = new double[50];
        uint counter;
        uint timeElapsed;
        double timeRemaining;
        bool initializedRemainingTimer = false;
        /// <summary>
        /// Set by setComplete. bgWorker_RunWorkerCompleted reads it to decide whether to close the
        /// window.
        /// </summary>
        bool isComplete = false;

        System.Windows.Threading.DispatcherTimer progressTimer;
        System.Windows.Threading.DispatcherTimer remainingTimer;
        BackgroundWorker bgWorker;
        bool hasBegun = false;

        public readonly MainWindow mainWindow;
        public WPFMessageBox messageBox;

        public ProgressWindow(MainWindow mw)
        {
            mainWindow = mw;
            messageBox = new WPFMessageBox();
            InitializeComponent();
            initializeProgressBar();
        }

        internal void initializeProgressBar()
        {
            button_close.Visibility = Visibility.Hidden;
        }

        public void updateProgressHeader(string text)
        {
            Title = text;
        }

        public void updateProgressText(string text)
        {
            label_progressText.Content = text;
        }

        public void updateProgressBarValues(uint initialValue, uint maxValue, bool indeterminate = false)
        {
            progressBar_progress.Minimum = initialValue;
            progressBar_progress.Maximum = maxValue;
            progressBar_progress.Value = initialValue;
            progressBar_progress.IsIndeterminate = indeterminate;
            current = initialValue;
            max = maxValue;
        }

        public void updateProgressBar(TaskbarItemProgressState progressState = TaskbarItemProgressState.Normal)
        {
            // Advances by one step. For example, current 3 of max 4 shows 75% and a taskbar value
            // of 0.75. A max of 0 hides the label.
            progressBar_progress.Value = ++current;
            if (max == 0)
            {
                label_progressPercent.Visibility = Visibility.Hidden;
            }
            else
            {
                label_progressPercent.Visibility = Visibility.Visible;
                label_progressPercent.Content = Math.Round((((float)current / (float)max) * 100)) + "%";
            }
            TaskbarItemInfo.ProgressState = progressState;
            TaskbarItemInfo.ProgressValue = (float)current / max;
        }

        public void taskbarError()
        {
            TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Error;
        }

        public void initializeTime()
        {
            progressTimer = new System.Windows.Threading.DispatcherTimer();
            progressTimer.Tick += new EventHandler(progressTimer_Tick);
            // Ticks once a second, and each tick adds one second to timeElapsed.
            progressTimer.Interval = new TimeSpan(0, 0, 1);
            progressTimer.IsEnabled = true;
            progressTimer.Start();
        }

        public void stopTime()
        {
            progressTimer.Stop();
        }

        void progressTimer_Tick(object sender, EventArgs e)
        {
            ++timeElapsed;
            TimeSpan time = TimeSpan.FromSeconds(timeElapsed);
            label_timeElapsed.Content = "Elapsed Time: " + time.ToString(@"hh\:mm\:ss");
        }

        public void calulateTime(TimeSpan time, double i, double length)
        {
            // The countdown timer is created on the first sample only. resetTime clears the flag
            // so a new one is made.
            if (!initializedRemainingTimer)
            {
                remainingTimer = new System.Windows.Threading.DispatcherTimer();
                remainingTimer.Tick += new EventHandler(remainingTimer_Tick);
                remainingTimer.Interval = new TimeSpan(0, 0, 1);
                remainingTimer.IsEnabled = true;
                remainingTimer.Start();
                initializedRemainingTimer = true;
            }

            // counter goes back to 0 when it reaches 49, so slots 0 to 48 are the ones written
            // over.
            if (counter == 49)
                counter = 0;

            timeArray[counter++] = time.TotalMilliseconds;
            double sum = 0;
            uint sumCounter = 0;

            // Empty slots are skipped, so the average uses only recorded samples.
            for (uint i2 = 0; i2 < timeArray.Length; ++i2)
            {
                if (timeArray[i2] > 0)
                {
                    ++sumCounter;
                    sum += timeArray[i2];
                }
            }

            double avg = sumCounter > 0 ? Math.Round(sum / sumCounter) : 0;
            // Equals avg × (length − i − 1). For example, avg 2000 ms, length 10 and i 3 give 2000
            // × 10 × 0.6 = 12000 ms.
            timeRemaining = avg * length * (1 - ((i + 1) / length));
        }

        void remainingTimer_Tick(object sender, EventArgs e)
        {
            // Between samples the estimate drops by one second per tick.
            timeRemaining -= 1000;
            TimeSpan time = TimeSpan.FromMilliseconds(timeRemaining);
            label_timeRemaining.Content = "Time Remaining: " + time.ToString(@"hh\:mm\:ss");
        }

        public void hideTime()
        {
            label_timeRemaining.Visibility = Visibility.Hidden;
        }

        public void showTime()
        {
            label_timeRemaining.Visibility = Visibility.Visible;
        }

        public void resetTime()
        {
            initializedRemainingTimer = false;
            // Needs calulateTime to have run at least once, since remainingTimer is only created
            // there. The buffer is swapped for 50 empty slots.
            remainingTimer.IsEnabled = false;
            remainingTimer = null;
            counter = 0;
            timeArray = null;
            timeArray = new double[50];
            timeRemaining = 0;
            label_timeRemaining.Content = "Time Remaining: ??:??:??";
        }
        
        private void ProgressBar_Loaded(object sender, RoutedEventArgs e)
        {
            // The run starts as soon as the window loads, on a BackgroundWorker thread.
            bgWorker = new BackgroundWorker();
            bgWorker.DoWork += bgWorker_DoWork;
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);
            bgWorker.RunWorkerAsync();
        }

        void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Set on the worker thread. ProgressBar_Closing reads it to decide whether closing
            // should cancel.
            hasBegun = true;
            mainWindow.overviewHelper.generate();
        }

        /// <summary>
        /// A run that reached setComplete leaves the window open to show the results. Any other
        /// ending closes it, after showing the error if generate threw one.
        /// </summary>
        void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            hasBegun = false;
            if (e.Error != null)
                MessageBox.Show(e.Error.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            if (!isComplete)
                Close();
        }

        public void showMessage(string text, string title, System.Drawing.Icon icon)
        {
            messageBox.showMessage(text, title, icon);
        }

        public void setComplete(string routeFails)
        {
            isComplete = true;
            Title = "Complete";
            progressBar_progress.Visibility = Visibility.Hidden;
            label_progressPercent.Visibility = Visibility.Hidden;
            label_timeRemaining.Visibility = Visibility.Hidden;
            TextBlock text = new TextBlock();
            Hyperlink link = new Hyperlink(new Run(mainWindow.overviewHelper.outputDir));
            link.Click += linkToOutputFolder_Click;
            text.Inlines.Add("Job done, check the output folder for the overview helper files:\n");
            text.Inlines.Add(link);
            label_progressText.Content = text;
            button_close.IsEnabled = true;
            button_close.IsDefault = true;
            button_close.Visibility = Visibility.Visible;
            Cursor = Cursors.Arrow;
            TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
            TaskbarItemInfo.ProgressValue = 1;

            if (!String.IsNullOrWhiteSpace(routeFails)) 
            {
                RouteErrorsWindow errorsWindow = new RouteErrorsWindow(routeFails, this);
                // setComplete is reached through Dispatcher.Invoke, so this modal dialog also
                // keeps generate from returning until it is closed.
                errorsWindow.ShowDialog();
            }
        }

        void linkToOutputFolder_Click(object sender, RoutedEventArgs e)
        {
            // Opens the output folder through the shell, then closes this window.
            Process.Start(mainWindow.overviewHelper.outputDir);
            Close();
        }

        private void button_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ProgressBar_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is not stopped. The helper's flag makes maps not yet started skip their
            // work, and the window is disabled while the run winds down.
            if (hasBegun)
            {
                mainWindow.overviewHelper.cancelling = true;
                IsEnabled = false;
            }

            // The shared message box closes with this window whether or not a run was going.
            messageBox.Close();
        }
    }
}
