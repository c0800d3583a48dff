/*
 * Declares a callback type that takes a tree node and returns a tree node.
 */
using System.Windows.Forms;

namespace LogicPlugin
{
  public delegate TreeNode FindDatabaseNode(TreeNode _documentTreeNode);
}
