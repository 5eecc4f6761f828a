/*
 * Lets code on a worker thread drive the progress window. Each method wraps its arguments in a
 * lambda and runs it on the window's dispatcher with Invoke, which waits until the UI thread has
 * run it. The window is given once in the constructor and is used by every call.
 */
using System;
using System.Windows;
using System.Windows.Shell;
using System.Windows.Controls;
using System.Drawing;
using System.Windows.Forms;

namespace LanreMex
{
    class ProgressMethods
    {
        ProgressWindow progress;
        public ProgressMethods(ProgressWindow p)
        {
            progress = p;
        }

        public void showMessage(string text, string title, Icon icon)
        {
            // Invoke is synchronous, so the calling worker waits here until the window's
            // showMessage returns.
            progress.Dispatcher.Invoke(new MethodInvoker(()
                => progress.showMessage(text, title, icon)));
        }

        public void updateProgressHeader(string text)
        {
            progress.Dispatcher.Invoke(new MethodInvoker(()
                => progress.updateProgressHeader(text)));
        }

        public void updateProgressText(string text)
        {
            progress.Dispatcher.Invoke(new MethodInvoker(()
                => progress.updateProgressText(text)));
        }

        public void updateProgressBarValues(uint initialValue, uint maxValue, bool indeterminate = false)
        {
            progress.Dispatcher.Invoke(new MethodInvoker(()
                => progress.updateProgressBarValues(initialValue, maxValue, indeterminate)));
        }

        public void updateProgressBar(TaskbarItemProgressState progressState = TaskbarItemProgressState.Normal)
        {
            progress.Dispatcher.Invoke(new MethodInvoker(()
                => progress.updateProgressBar(progressState)));
        }

        public void taskbarError()
        {
            // Sets the range to 0 to 1 and then advances once, so the bar is full (current 1 of
            // max 1, 100%) before the taskbar state turns to Error.
            updateProgressBarValues(0, 1, false);
            updateProgressBar(TaskbarItemProgressState.Normal);
            progress.Dispatcher.Invoke(new MethodInvoker(()
                => progress.taskbarError()));
        }

        public void initializeTime()
        {
            progress.Dispatcher.Invoke(new MethodInvoker(()
                => progress.initializeTime()));
        }

        public void stopTime()
        {
            progress.Dispatcher.Invoke(new MethodInvoker(()
                => progress.stopTime()));
        }

        /// <summary>
        /// Taking doubles means the window's estimate (i + 1) / length is computed without integer
        /// truncation.
        /// </summary>
        public void calulateTime(TimeSpan time, double i, double length)
        {
            progress.Dispatcher.Invoke(new MethodInvoker(()
                => progress.calulateTime(time, i, length)));
        }

        public void hideTime()
        {
            progress.Dispatcher.Invoke(new MethodInvoker(()
                => progress.hideTime()));
        }

        public void showTime()
        {
            progress.Dispatcher.Invoke(new MethodInvoker(()
                => progress.showTime()));
        }

        public void resetTime()
        {
            progress.Dispatcher.Invoke(new MethodInvoker(()
                => progress.resetTime()));
        }

        public void setComplete(string routeFails)
        {
            progress.Dispatcher.Invoke(new MethodInvoker(()
                => progress.setComplete(routeFails)));
        }
    }
}
