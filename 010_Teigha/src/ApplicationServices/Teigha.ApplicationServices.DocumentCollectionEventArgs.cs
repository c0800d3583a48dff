/*
 * Wraps the Document that a collection event concerns, supplied once by internal code.
 */
using System;

namespace Teigha.ApplicationServices;

public sealed class DocumentCollectionEventArgs : EventArgs
{
    private Document m_document;

    public Document Document => m_document;

    internal DocumentCollectionEventArgs(Document doc)
    {
        m_document = doc;
    }
}
