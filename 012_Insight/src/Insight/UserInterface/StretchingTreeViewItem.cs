/*
 * A TreeViewItem that, once loaded, removes the middle column from its template's root Grid when
 * that Grid has exactly three columns. It gives its own children containers of the same type, so
 * nested generated levels do the same.
 */
using System.Windows;
using System.Windows.Controls;

namespace Insight.UserInterface
{
    internal class StretchingTreeViewItem : TreeViewItem
    {
        public StretchingTreeViewItem()
        {
            Loaded += StretchingTreeViewItem_Loaded;
        }

        void StretchingTreeViewItem_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.VisualChildrenCount > 0)
            {
                Grid grid = this.GetVisualChild(0) as Grid;
                if (grid != null && grid.ColumnDefinitions.Count == 3)
                {
                    grid.ColumnDefinitions.RemoveAt(1);
                }
            }
        }
        
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new StretchingTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is StretchingTreeViewItem;
        }
    }
}
