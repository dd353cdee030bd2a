// Stand-in for MahApps.Metro, written from its callers: applies a base theme ("BaseLight" or
// "BaseDark") and an accent colour to the whole application, and lists both.
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace MahApps.Metro
{
    public static class ThemeManager
    {
        private static readonly Dictionary<string, (Color Background, Color Foreground)> appThemes = new Dictionary<string, (Color, Color)>
        {
            { "BaseLight", (Colors.White, Colors.Black) },
            { "BaseDark", (Color.FromRgb(0x25, 0x25, 0x25), Colors.White) },
        };

        private static readonly Dictionary<string, Color> accents = new Dictionary<string, Color>
        {
            { "Red", Color.FromRgb(0xE5, 0x14, 0x00) },
            { "Green", Color.FromRgb(0x60, 0xA9, 0x17) },
            { "Blue", Color.FromRgb(0x11, 0x9E, 0xDA) },
            { "Purple", Color.FromRgb(0x65, 0x50, 0xBF) },
            { "Orange", Color.FromRgb(0xFA, 0x68, 0x00) },
            { "Teal", Color.FromRgb(0x00, 0xAB, 0xA9) },
            { "Pink", Color.FromRgb(0xF4, 0x72, 0xD0) },
            { "Brown", Color.FromRgb(0x82, 0x5A, 0x2C) },
            { "Steel", Color.FromRgb(0x64, 0x76, 0x87) },
        };

        private static ResourceDictionary applied;

        /// <summary>Names of the base themes: "BaseLight" and "BaseDark".</summary>
        public static IEnumerable<string> AppThemes => appThemes.Keys;

        /// <summary>Names of the accent colours, "Blue" among them.</summary>
        public static IEnumerable<string> Accents => accents.Keys;

        /// <summary>The base theme applied last, or null before the first call.</summary>
        public static string AppTheme { get; private set; }

        /// <summary>The accent applied last, or null before the first call.</summary>
        public static string Accent { get; private set; }

        /// <summary>
        /// Applies both to every window open now and to those opened later; an unknown name throws.
        /// </summary>
        public static void ChangeAppStyle(Application application, string accent, string appTheme)
        {
            if (accent == null || !accents.ContainsKey(accent))
                throw new ArgumentException("Unknown accent: " + accent, nameof(accent));
            if (appTheme == null || !appThemes.ContainsKey(appTheme))
                throw new ArgumentException("Unknown theme: " + appTheme, nameof(appTheme));

            Accent = accent;
            AppTheme = appTheme;

            var accentBrush = new SolidColorBrush(accents[accent]);
            var foreground = new SolidColorBrush(appThemes[appTheme].Foreground);
            var resources = new ResourceDictionary
            {
                [SystemColors.HighlightBrushKey] = accentBrush,
                [SystemColors.InactiveSelectionHighlightBrushKey] = accentBrush,
                [SystemColors.HighlightTextBrushKey] = Brushes.White,
            };
            resources.Add(typeof(ProgressBar), ForegroundStyle(typeof(ProgressBar), accentBrush));
            // Text drawn straight on the window follows the theme ...
            foreach (Type type in new[] { typeof(Label), typeof(CheckBox), typeof(RadioButton), typeof(GroupBox) })
                resources.Add(type, ForegroundStyle(type, foreground));
            // ... while these draw their own light background, so their text keeps the system colour.
            foreach (Type type in new[] { typeof(DataGrid), typeof(ComboBox), typeof(TreeView), typeof(StatusBar), typeof(ToolBar) })
                resources.Add(type, ForegroundStyle(type, SystemColors.ControlTextBrush));

            if (applied != null)
                application.Resources.MergedDictionaries.Remove(applied);
            application.Resources.MergedDictionaries.Add(applied = resources);

            foreach (Window window in application.Windows)
            {
                if (window is MetroWindow metroWindow)
                    Apply(metroWindow);
            }
        }

        internal static void Apply(MetroWindow window)
        {
            if (AppTheme == null)
                return;

            window.Background = new SolidColorBrush(appThemes[AppTheme].Background);
            window.Foreground = new SolidColorBrush(appThemes[AppTheme].Foreground);
            window.BorderBrush = new SolidColorBrush(accents[Accent]);
            window.BorderThickness = new Thickness(1);
        }

        private static Style ForegroundStyle(Type type, Brush foreground)
        {
            var style = new Style(type);
            style.Setters.Add(new Setter(Control.ForegroundProperty, foreground));
            return style;
        }
    }
}
