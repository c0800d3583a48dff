/*
 * Tree node for a folder that shows image 0 when collapsed and image 1 when expanded. It does this
 * by handling the tree view's before-expand and before-collapse events.
 */
using System;
using System.Windows.Forms;
using CommonPlugin;

namespace PilotIcePlugin
{
    public class PilotIceFolder : PilotIceSourceFolder
    {
        protected void setupImageIndex(int _index)
        {
            base.ImageIndex = _index;
            base.SelectedImageIndex = base.ImageIndex;
        }

        /// <summary>
        /// The tree view raises these events for every node, so only nodes that are PilotIceFolder
        /// get their image changed.
        /// </summary>
        protected void setupImageIndex(TreeNode _treeNode, int _index)
        {
            if (_treeNode is PilotIceFolder)
            {
                (_treeNode as PilotIceFolder).setupImageIndex(_index);
            }
        }

        public PilotIceFolder(Guid _guid) : base(_guid)
        {
            setupImageIndex(0);
        }

        /// <summary>
        /// The node must already be in a TreeView. Removing the handlers before adding them keeps
        /// one subscription per folder even when this is called repeatedly. Each folder subscribes
        /// its own handlers, and each handler acts on e.Node, so with several folders the same
        /// image is set more than once.
        /// </summary>
        public void ControlExpandCollapse()
        {
            TreeView.BeforeExpand -= new TreeViewCancelEventHandler(beforeExpand);
            TreeView.BeforeCollapse -= new TreeViewCancelEventHandler(beforeCollapse);

            TreeView.BeforeExpand += new TreeViewCancelEventHandler(beforeExpand);
            TreeView.BeforeCollapse += new TreeViewCancelEventHandler(beforeCollapse);
        }

        private void beforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            setupImageIndex(e.Node, 1);
        }

        private void beforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
            setupImageIndex(e.Node, 0);
        }
    }
}
