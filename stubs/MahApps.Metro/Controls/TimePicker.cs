// Stand-in for MahApps.Metro, written from its callers: a box for a time of day as hh:mm:ss.
// SelectedTime follows what is typed: empty is no time, a time under a day is taken, anything
// else leaves it as it was.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class TimePicker : TextBox
    {
        public static readonly DependencyProperty SelectedTimeProperty = DependencyProperty.Register(
            nameof(SelectedTime), typeof(TimeSpan?), typeof(TimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((TimePicker)d).ShowTime()));

        private bool typing;

        public TimeSpan? SelectedTime
        {
            get => (TimeSpan?)GetValue(SelectedTimeProperty);
            set => SetValue(SelectedTimeProperty, value);
        }

        /// <summary>
        /// TextChanged is raised after SelectedTime follows the text, so its handlers read the new time.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            typing = true;
            if (string.IsNullOrWhiteSpace(Text))
                SelectedTime = null;
            else if (TryParseTime(Text, out TimeSpan time))
                SelectedTime = time;
            typing = false;
            base.OnTextChanged(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            ShowTime();
        }

        private static bool TryParseTime(string text, out TimeSpan time)
        {
            return TimeSpan.TryParse(text, CultureInfo.CurrentCulture, out time) && time >= TimeSpan.Zero && time < TimeSpan.FromDays(1);
        }

        private void ShowTime()
        {
            if (typing)
                return;
            string text = SelectedTime?.ToString(@"hh\:mm\:ss") ?? string.Empty;
            if (Text != text)
                Text = text;
        }
    }
}
