/*
 * Signature for system-variable-changing handlers, taking the sender and
 * SystemVariableChangingEventArgs.
 */
namespace Teigha.ApplicationServices
{
    public delegate void SystemVariableChangingEventHandler(object sender, SystemVariableChangingEventArgs e);
}
