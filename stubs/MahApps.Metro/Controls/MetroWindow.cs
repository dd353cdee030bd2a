// Stand-in for MahApps.Metro, written from its callers: the base window of the Manager's and the
// Updater's windows, a plain WPF window that takes the theme ThemeManager applied.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public MetroWindow()
        {
            ThemeManager.Apply(this);
        }
    }
}
