/*
 * Signature for document-begin-close handlers, taking the sender and DocumentBeginCloseEventArgs.
 */
namespace Teigha.ApplicationServices
{
    public delegate void DocumentBeginCloseEventHandler(object sender, DocumentBeginCloseEventArgs e);
}
