/*
 * Shows a wait cursor while the UI thread is busy, and message boxes for errors, warnings and
 * information; isBusy is shared by SetBusyState and its timer callback.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace PelnoVex.Manager.Helpers
{
    public static class UiHelper
    {
        /// <summary>
        /// True while the wait cursor is shown, so repeated calls in one busy stretch create only
        /// one timer; the timer's callback clears it.
        /// </summary>
        private static bool isBusy;

        /// <summary>
        /// Shows the wait cursor until the dispatcher has done the work queued so far and goes idle,
        /// so callers never reset it themselves.
        /// </summary>
        public static void SetBusyState()
        {
            if (isBusy)
                return;

            isBusy = true;
            Mouse.OverrideCursor = Cursors.Wait;
            // A zero interval at ApplicationIdle priority makes the tick wait until all queued
            // work of higher priority is done; this constructor starts the timer itself.
            new DispatcherTimer(TimeSpan.Zero, DispatcherPriority.ApplicationIdle, (sender, e) =>
            {
                ((DispatcherTimer)sender).Stop();
                Mouse.OverrideCursor = null;
                isBusy = false;
            }, Dispatcher.CurrentDispatcher);
        }

        public static void ShowException(Exception ex)
        {
            MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void ShowWarning(string message, string caption)
        {
            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void ShowInfo(string message, string caption)
        {
            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
