using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using PelnoVex.Shared.Entities;

namespace PelnoVex.Manager.Helpers
{
    public static class TreeViewHelper
    {
        /// <summary>
        /// Builds the node of the one item under parentId (null: the template's root item), with
        /// the items below it as child nodes in their order. Each node shows the item's name and
        /// holds its ID in Tag; deleted items are left out.
        /// </summary>
        public static TreeViewItem FillTreeView(List<TemplateItem> items, string parentId)
        {
            return GetNode(items, items.Single(t => t.ParentId == parentId && !t.IsDeleted));
        }

        private static TreeViewItem GetNode(List<TemplateItem> items, TemplateItem item)
        {
            var node = new TreeViewItem { Header = item.Name, Tag = item.ID, IsExpanded = true };
            foreach (var child in items.Where(t => t.ParentId == item.ID && !t.IsDeleted).OrderBy(t => t.Order))
            {
                node.Items.Add(GetNode(items, child));
            }
            return node;
        }
    }
}
