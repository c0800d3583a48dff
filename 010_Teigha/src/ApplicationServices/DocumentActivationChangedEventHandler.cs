/*
 * Signature for document-activation-changed handlers, taking the sender and
 * DocumentActivationChangedEventArgs.
 */
namespace Teigha.ApplicationServices
{
    public delegate void DocumentActivationChangedEventHandler(object sender, DocumentActivationChangedEventArgs e);
}
