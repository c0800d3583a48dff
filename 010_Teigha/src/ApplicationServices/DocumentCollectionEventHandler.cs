/*
 * Signature for document collection event handlers, taking the sender and
 * DocumentCollectionEventArgs.
 */
namespace Teigha.ApplicationServices
{
    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);
}
