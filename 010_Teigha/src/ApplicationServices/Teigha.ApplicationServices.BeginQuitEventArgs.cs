/*
 * Lets quit handlers cancel by setting IsVetoed. The flag starts false, and both accessors marshal
 * it as a one-byte bool for native callers.
 */
using System;
using System.Runtime.InteropServices;

namespace Teigha.ApplicationServices;

public sealed class BeginQuitEventArgs : EventArgs
{
    private bool m_veto;

    public bool IsVetoed
    {
        [return: MarshalAs(UnmanagedType.U1)] get
        { return m_veto; }
        [param: MarshalAs(UnmanagedType.U1)] set
        { m_veto = value; }
    }

    internal BeginQuitEventArgs()
    {
        m_veto = false;
    }
}
