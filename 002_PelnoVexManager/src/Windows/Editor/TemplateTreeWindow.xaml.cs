/*
 * Lets the user pick one template item from a tree. The constructor builds the tree from the given
 * list with TreeViewHelper.FillTreeView, passing null as the second argument, and adds the result
 * as the only root. Select maps the chosen node's Tag back to the item with the same ID, stores it
 * in Item and closes with a true result.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using MahApps.Metro.Controls;

using PelnoVex.Manager.Helpers;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Repository;

namespace PelnoVex.Manager.Windows.Editor
{
    /// <summary>
    /// Interaction logic for TemplateTreeWindow.xaml
    /// </summary>
    public partial class TemplateTreeWindow : MetroWindow
    {
        /// <summary>
        /// Entities
        /// </summary>
        private List<TemplateItem> _templateItems = null;

        /// <summary>
        /// Caller parameter
        /// </summary>
        public TemplateItem Item { get; private set; }

        /// <summary>
        /// TemplateTreeWindow class constructor
        /// </summary>
        public TemplateTreeWindow(List<TemplateItem> templateItems)
        {
            InitializeComponent();
            _templateItems = templateItems;

            tvContentItems.Items.Clear();
            tvContentItems.Items.Add(TreeViewHelper.FillTreeView(_templateItems, null));
        }

        /// <summary>
        /// Select click event handler
        /// </summary>
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If nothing is selected, or the selection is not a TreeViewItem, the click does
                // nothing and the dialog stays open.
                if (tvContentItems.SelectedItem is TreeViewItem item)
                {
                    // Single throws when no item, or more than one, has this ID, and a null Tag
                    // throws too. The catch logs and shows the error, Item stays unchanged and the
                    // dialog stays open.
                    Item = _templateItems.Single(t => t.ID == item.Tag.ToString());
                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }
    }
}
