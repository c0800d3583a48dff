/*
 * Names the system variable for a changing event; the name is fixed at construction.
 */
using System;

namespace Teigha.ApplicationServices;

public sealed class SystemVariableChangingEventArgs : EventArgs
{
    private string m_name;

    public string Name => m_name;

    internal SystemVariableChangingEventArgs(string name)
    {
        m_name = name;
    }
}
