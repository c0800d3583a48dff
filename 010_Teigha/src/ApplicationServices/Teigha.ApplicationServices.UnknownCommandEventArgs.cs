/*
 * Gives handlers the global command name for an unknown-command event; only internal code can
 * construct it.
 */
using System;

namespace Teigha.ApplicationServices;

public sealed class UnknownCommandEventArgs : EventArgs
{
    private string m_globalcommandname;

    internal UnknownCommandEventArgs(string globalcommandname)
    {
        m_globalcommandname = globalcommandname;
    }

    public string GlobalCommandName => m_globalcommandname;
}
