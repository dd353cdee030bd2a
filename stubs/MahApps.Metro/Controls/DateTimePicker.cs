// Stand-in for MahApps.Metro, written from its callers: a date (a WPF DatePicker) and a time of
// day (a TimePicker) that together make SelectedDate.
using System;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class DateTimePicker : UserControl
    {
        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register(
            nameof(SelectedDate), typeof(DateTime?), typeof(DateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DateTimePicker)d).ShowDate()));

        private readonly DatePicker datePicker = new DatePicker();
        private readonly TimePicker timePicker = new TimePicker { Width = 70, VerticalContentAlignment = VerticalAlignment.Center };
        private bool showing;

        public DateTimePicker()
        {
            DockPanel.SetDock(timePicker, Dock.Right);
            Content = new DockPanel { Children = { timePicker, datePicker } };
            datePicker.SelectedDateChanged += (s, e) => ReadParts();
            timePicker.TextChanged += (s, e) => ReadParts();
        }

        public DateTime? SelectedDate
        {
            get => (DateTime?)GetValue(SelectedDateProperty);
            set => SetValue(SelectedDateProperty, value);
        }

        /// <summary>
        /// No date is no value; a date without a valid time keeps the time it had (midnight at first).
        /// </summary>
        private void ReadParts()
        {
            if (showing)
                return;
            DateTime? date = datePicker.SelectedDate;
            TimeSpan time = timePicker.SelectedTime ?? SelectedDate?.TimeOfDay ?? TimeSpan.Zero;
            showing = true;
            SelectedDate = date.HasValue ? date.Value.Date + time : (DateTime?)null;
            showing = false;
        }

        private void ShowDate()
        {
            if (showing)
                return;
            showing = true;
            datePicker.SelectedDate = SelectedDate?.Date;
            timePicker.SelectedTime = SelectedDate?.TimeOfDay;
            showing = false;
        }
    }
}
