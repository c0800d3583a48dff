/*
 * Reports the document and global command name for a vetoed lock-mode change. Both are fixed at
 * construction by a public constructor.
 */
using System;

namespace Teigha.ApplicationServices;

public sealed class DocumentLockModeChangeVetoedEventArgs : EventArgs
{
    private Document m_document;

    private string m_globalcommandname;

    public string GlobalCommandName => m_globalcommandname;

    public Document Document => m_document;

    public DocumentLockModeChangeVetoedEventArgs(Document doc, string globalcommandname)
    {
        m_document = doc;
        m_globalcommandname = globalcommandname;
    }
}
