/*
 * Gives handlers both the new and the old layout names. The constructor takes the new name first
 * and the old one second.
 */
using System;

namespace Teigha.ApplicationServices;

public sealed class LayoutSwitchingEventArgs : EventArgs
{
    private string m_pNewLayout;

    private string m_pOldLayout;

    public string NewLayout => m_pNewLayout;

    public string OldLayout => m_pOldLayout;

    internal LayoutSwitchingEventArgs(string newLayout, string oldLayout)
    {
        m_pNewLayout = newLayout;
        m_pOldLayout = oldLayout;
    }
}
