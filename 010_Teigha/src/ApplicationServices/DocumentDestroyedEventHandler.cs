/*
 * Signature for document-destroyed handlers, taking the sender and DocumentDestroyedEventArgs.
 */
namespace Teigha.ApplicationServices
{
    public delegate void DocumentDestroyedEventHandler(object sender, DocumentDestroyedEventArgs e);
}
