/*
 * Reports a system variable name together with a Changed flag. The internal constructor takes the
 * flag first and the name second, and the flag is marshalled as a one-byte bool.
 */
using System;
using System.Runtime.InteropServices;

namespace Teigha.ApplicationServices;

public sealed class SystemVariableChangedEventArgs : EventArgs
{
    private bool m_changed;

    private string m_name;

    public bool Changed
    {
        [return: MarshalAs(UnmanagedType.U1)] get
        { return m_changed; }
    }

    public string Name => m_name;

    internal SystemVariableChangedEventArgs([MarshalAs(UnmanagedType.U1)] bool changed, string name)
    {
        m_changed = changed;
        m_name = name;
    }
}
