/*
 * Passes the single string given at construction to handlers through FirstLine.
 */
using System;

namespace Teigha.ApplicationServices;

public sealed class LispWillStartEventArgs : EventArgs
{
    private string m_FistLine;

    internal LispWillStartEventArgs(string firstline)
    {
        m_FistLine = firstline;
    }

    public string FirstLine => m_FistLine;
}
