/*
 * Holds the global command name for command events. The parameterless constructor leaves
 * GlobalCommandName null, so handlers must allow for that.
 */
using System;

namespace Teigha.ApplicationServices;

public sealed class CommandEventArgs : EventArgs
{
    private string m_globalcommandname;

    internal CommandEventArgs(string globalcommandname)
    {
        m_globalcommandname = globalcommandname;
    }

    internal CommandEventArgs()
    { }

    public string GlobalCommandName => m_globalcommandname;
}
