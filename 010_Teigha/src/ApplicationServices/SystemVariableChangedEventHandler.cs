/*
 * Signature for system-variable-changed handlers, taking the sender and
 * SystemVariableChangedEventArgs.
 */
namespace Teigha.ApplicationServices
{
    public delegate void SystemVariableChangedEventHandler(object sender, SystemVariableChangedEventArgs e);
}
