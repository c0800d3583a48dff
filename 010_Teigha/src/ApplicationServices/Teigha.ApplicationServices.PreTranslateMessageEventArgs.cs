/*
 * Wraps a Windows MSG for handlers that may inspect or replace it, and that mark it done by
 * setting Handled. Handled is marshalled as a one-byte bool.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace Teigha.ApplicationServices;

public sealed class PreTranslateMessageEventArgs : EventArgs
{
    private bool m_handled;
    private MSG m_message;

    public bool Handled
    {
        [return: MarshalAs(UnmanagedType.U1)] get
        { return m_handled; }
        [param: MarshalAs(UnmanagedType.U1)] set
        { m_handled = value; }
    }

    /// <summary>
    /// MSG is a struct, so the getter returns a copy. Edits to that copy are lost unless they are
    /// written back through the setter.
    /// </summary>
    public MSG Message
    {
        get
        {
            return m_message;
        }
        set
        {
            m_message = value;
        }
    }

    internal PreTranslateMessageEventArgs(MSG pMsg)
    {
        // The constructor goes through the property setters, so every new instance starts with
        // Handled set to false.
        Handled = false;
        Message = pMsg;
    }
}
