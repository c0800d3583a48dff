/*
 * Makes a TreeView create StretchingTreeViewItem containers for its items, unless an item already
 * is one.
 */
using System.Windows;
using System.Windows.Controls;

namespace Insight.UserInterface
{
    public class StretchingTreeView : TreeView
    {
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
