/*
 * Exposes a TreeView's selection as a bindable SelectedItem property. When the tree's selection
 * changes, the new item is copied into the property, and setting the property to a TreeViewItem
 * from outside selects that item. The handler is hooked to SelectedItemChanged when the behavior
 * attaches and unhooked when it detaches.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace PelnoVex.Manager.Behaviors
{
    public class BindableTreeViewSelectedItemBehavior : Behavior<System.Windows.Controls.TreeView>
    {
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem",
            typeof(object),
            typeof(BindableTreeViewSelectedItemBehavior),
            new UIPropertyMetadata(null, OnSelectedItemChanged));

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// Only a TreeViewItem container can be selected from here; any other value, such as a
        /// bound data object, is stored without changing the tree.
        /// </summary>
        private static void OnSelectedItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is TreeViewItem item)
                item.SetValue(TreeViewItem.IsSelectedProperty, true);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectedItemChanged += OnTreeViewSelectedItemChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (AssociatedObject != null)
                AssociatedObject.SelectedItemChanged -= OnTreeViewSelectedItemChanged;
        }

        private void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SelectedItem = e.NewValue;
        }
    }
}
