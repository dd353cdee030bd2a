// Stand-in for MahApps.Metro, written from its callers: a number box with up and down buttons.
// Value is empty (null) or kept between Minimum and Maximum; the buttons and the arrow keys step
// it by Interval; every change raises ValueChanged.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MahApps.Metro.Controls
{
    public class NumericUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double?), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(double), typeof(NumericUpDown), new PropertyMetadata(double.MinValue, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(double), typeof(NumericUpDown), new PropertyMetadata(double.MaxValue, OnRangeChanged));

        public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register(
            nameof(Interval), typeof(double), typeof(NumericUpDown), new PropertyMetadata(1d));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double?>), typeof(NumericUpDown));

        private readonly TextBox textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
        private bool typing;

        public NumericUpDown()
        {
            var up = new RepeatButton { Content = "▲", FontSize = 8, Width = 18 };
            var down = new RepeatButton { Content = "▼", FontSize = 8, Width = 18 };
            up.Click += (s, e) => Step(Interval);
            down.Click += (s, e) => Step(-Interval);
            var buttons = new UniformGrid { Rows = 2, Children = { up, down } };
            DockPanel.SetDock(buttons, Dock.Right);
            Content = new DockPanel { Children = { buttons, textBox } };

            textBox.TextChanged += (s, e) => ReadText();
            textBox.LostFocus += (s, e) => ShowValue();
            // Only Enter and the up and down arrows are handled here, and the mouse wheel does not
            // step the value, unlike the MahApps.Metro NumericUpDown, which by default steps by
            // Interval on the wheel.
            textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
        }

        public event RoutedPropertyChangedEventHandler<double?> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public double Interval
        {
            get => (double)GetValue(IntervalProperty);
            set => SetValue(IntervalProperty, value);
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            var control = (NumericUpDown)d;
            var number = (double?)value;
            return number.HasValue ? Math.Min(Math.Max(number.Value, control.Minimum), control.Maximum) : (double?)null;
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (NumericUpDown)d;
            if (!control.typing)
                control.ShowValue();
            control.RaiseEvent(new RoutedPropertyChangedEventArgs<double?>((double?)e.OldValue, (double?)e.NewValue, ValueChangedEvent));
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                ShowValue();
            else if (e.Key == Key.Up)
                Step(Interval);
            else if (e.Key == Key.Down)
                Step(-Interval);
            else
                return;
            e.Handled = true;
        }

        /// <summary>
        /// Takes what is typed as the value while typing goes on: an empty box is no value, a
        /// number is kept within the range, anything else leaves the value as it was.
        /// </summary>
        private void ReadText()
        {
            typing = true;
            try
            {
                if (string.IsNullOrWhiteSpace(textBox.Text))
                    Value = null;
                else if (double.TryParse(textBox.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out double number))
                    Value = number;
            }
            finally
            {
                typing = false;
            }
        }

        private void Step(double delta)
        {
            Value = (Value ?? 0) + delta;
            ShowValue();
        }

        private void ShowValue()
        {
            string text = Value?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
            if (textBox.Text != text)
                textBox.Text = text;
        }
    }
}
