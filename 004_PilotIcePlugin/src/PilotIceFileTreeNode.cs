/*
 * Tree node whose file name is the local path of the PilotIceFile held in DBItem, or an empty
 * string when DBItem holds anything else or is null.
 */
using System.Windows.Forms;
using CommonPlugin;

namespace PilotIcePlugin
{
    public class PilotIceFileTreeNode : PluginFileTreeNode
    {
        public override string GetFileName()
        {
            PilotIceFile pi = this.DBItem as PilotIceFile;
            if (pi != null)
            {
                return pi.Path;
            }
            return string.Empty;
        }
    }
}
