using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TALLENEX.Shared.SolidModel
{
    /// <summary>
    /// One connected piece of a solid, bounded by its shells. Adding a shell sets that shell's
    /// ParentLump to this lump.
    /// </summary>
    public class Lump
    {
        private BrepSolid mParentSolid;
        private List<Shell> mShellList = new List<Shell>();

        public Lump(params Shell[] shellArray)
        {
            foreach (Shell shell in shellArray)
                AddShell(shell);
        }

        public BrepSolid ParentSolid
        {
            get { return mParentSolid; }
            internal set { mParentSolid = value; }
        }

        public ReadOnlyCollection<Shell> ShellList
        {
            get { return mShellList.AsReadOnly(); }
        }

        public void AddShell(Shell shell)
        {
            shell.ParentLump = this;
            mShellList.Add(shell);
        }
    }
}
