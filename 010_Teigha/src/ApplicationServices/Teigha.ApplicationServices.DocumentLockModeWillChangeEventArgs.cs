/*
 * Carries the document and global command name for a pending lock-mode change, both fixed at
 * construction. None of the three mode properties is backed by a field.
 */
using System;

namespace Teigha.ApplicationServices;

public sealed class DocumentLockModeWillChangeEventArgs : EventArgs
{
    private Document m_document;

    private string m_globalcommandname;

    public string GlobalCommandName => m_globalcommandname;

    /// <summary>
    /// CurrentMode, MyCurrentMode and MyNewMode each return DocumentLockMode.None whatever document
    /// or command was passed in, so handlers cannot tell modes apart through them.
    /// </summary>
    public DocumentLockMode CurrentMode
    {
        get
        {
            return DocumentLockMode.None;
        }
    }

    public DocumentLockMode MyCurrentMode
    {
        get
        {
            return DocumentLockMode.None;
        }
    }

    public DocumentLockMode MyNewMode
    {
        get
        {
            return DocumentLockMode.None;
        }
    }

    public Document Document => m_document;

    public DocumentLockModeWillChangeEventArgs(Document doc, string globalcommandname)
    {
        m_document = doc;
        m_globalcommandname = globalcommandname;
    }
}
