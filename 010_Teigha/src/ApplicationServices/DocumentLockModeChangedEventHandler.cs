/*
 * Signature for lock-mode-changed handlers, taking the sender and
 * DocumentLockModeChangedEventArgs.
 */
namespace Teigha.ApplicationServices
{
    public delegate void DocumentLockModeChangedEventHandler(object sender, DocumentLockModeChangedEventArgs e);
}
