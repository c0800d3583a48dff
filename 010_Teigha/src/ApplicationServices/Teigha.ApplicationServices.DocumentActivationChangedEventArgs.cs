/*
 * Passes a single flag value given at construction to activation-change handlers. The getter
 * marshals it as a one-byte bool for native callers.
 */
using System;
using System.Runtime.InteropServices;

namespace Teigha.ApplicationServices;

public sealed class DocumentActivationChangedEventArgs : EventArgs
{
    private bool m_newvalue;

    internal DocumentActivationChangedEventArgs([MarshalAs(UnmanagedType.U1)] bool newvalue)
    {
        m_newvalue = newvalue;
    }

    public bool NewValue
    {
        [return: MarshalAs(UnmanagedType.U1)] get
        { return m_newvalue; }
    }
}
