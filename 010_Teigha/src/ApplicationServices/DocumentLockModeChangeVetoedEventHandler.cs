/*
 * Signature for vetoed lock mode change handlers, taking DocumentLockModeChangeVetoedEventArgs.
 */
namespace Teigha.ApplicationServices
{
    public delegate void DocumentLockModeChangeVetoedEventHandler(object sender, DocumentLockModeChangeVetoedEventArgs e);
}
