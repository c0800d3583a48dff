/*
 * Holds the new layout name given at construction, exposed read-only to handlers.
 */
using System;

namespace Teigha.ApplicationServices;

public sealed class LayoutSwitchedEventArgs : EventArgs
{
    private string m_pNewLayout;

    public string NewLayout => m_pNewLayout;

    internal LayoutSwitchedEventArgs(string newLayout)
    {
        m_pNewLayout = newLayout;
    }
}
