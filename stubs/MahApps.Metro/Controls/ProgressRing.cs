// Stand-in for MahApps.Metro, written from its callers: a busy indicator, shown as a running
// indeterminate progress bar while IsActive is true and hidden otherwise.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class ProgressRing : UserControl
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive), typeof(bool), typeof(ProgressRing), new PropertyMetadata(false, (d, e) => ((ProgressRing)d).ShowState()));

        private readonly ProgressBar bar = new ProgressBar { Width = 160, Height = 12, Margin = new Thickness(10), VerticalAlignment = VerticalAlignment.Bottom };

        public ProgressRing()
        {
            Content = bar;
            ShowState();
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        private void ShowState()
        {
            bar.IsIndeterminate = IsActive;
            bar.Visibility = IsActive ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
