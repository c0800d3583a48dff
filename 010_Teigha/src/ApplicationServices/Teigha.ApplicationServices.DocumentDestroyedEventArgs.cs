/*
 * Carries only the file name given at construction, exposed read-only to handlers.
 */
using System;

namespace Teigha.ApplicationServices;

public sealed class DocumentDestroyedEventArgs : EventArgs
{
    private string m_filename;

    public string FileName => m_filename;

    internal DocumentDestroyedEventArgs(string filename)
    {
        m_filename = filename;
    }
}
