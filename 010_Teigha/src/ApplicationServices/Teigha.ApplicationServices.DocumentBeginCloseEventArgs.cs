/*
 * Lets handlers cancel a document close. Veto only ever sets the flag to true, with no way to
 * clear it, and only internal code reads IsVetoed.
 */
using System;
using System.Runtime.InteropServices;

namespace Teigha.ApplicationServices;

public sealed class DocumentBeginCloseEventArgs : EventArgs
{
    private bool m_veto;

    public DocumentBeginCloseEventArgs()
    {
        m_veto = false;
    }

    public void Veto()
    {
        m_veto = true;
    }

    internal bool IsVetoed
    {
        [return: MarshalAs(UnmanagedType.U1)] get
        { return m_veto; }
    }
}
