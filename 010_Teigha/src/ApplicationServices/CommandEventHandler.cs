/*
 * Signature for command event handlers, taking the sender and a CommandEventArgs.
 */
namespace Teigha.ApplicationServices
{
    public delegate void CommandEventHandler(object sender, CommandEventArgs e);
}
