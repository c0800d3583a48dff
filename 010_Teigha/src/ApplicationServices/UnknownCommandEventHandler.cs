/*
 * Signature for unknown-command handlers, taking the sender and UnknownCommandEventArgs.
 */
namespace Teigha.ApplicationServices
{
    public delegate void UnknownCommandEventHandler(object sender, UnknownCommandEventArgs e);
}
