using System;
using System.Windows.Forms;
using CommonPlugin;

namespace PilotIcePlugin
{
    /// <summary>
    /// Plugin object whose Type is the fixed string "Document", with no other state.
    /// </summary>
    public class PilotIceDocument : PilotIceObject
    {
        public override string Type { get { return "Document"; } }

        public PilotIceDocument() { }
    }
}
