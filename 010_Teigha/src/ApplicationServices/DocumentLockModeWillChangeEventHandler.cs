/*
 * Signature for lock-mode-will-change handlers, taking the sender and
 * DocumentLockModeWillChangeEventArgs.
 */
namespace Teigha.ApplicationServices
{
    public delegate void DocumentLockModeWillChangeEventHandler(object sender, DocumentLockModeWillChangeEventArgs e);
}
