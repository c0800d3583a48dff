using LogicPlugin;

namespace PilotIcePlugin
{
    /// <summary>
    /// Base of the host objects the plug-in puts in its trees: the kind is named by Type, the host
    /// object by ProductID (its Guid in "N" format).
    /// </summary>
    public abstract class PilotIceObject : PluginObject
    {
    }
}
