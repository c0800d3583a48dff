/*
 * Callback taking one user-supplied object, with no sender, returning nothing.
 */
namespace Teigha.ApplicationServices
{
    public delegate void ExecuteInApplicationContextCallback(object userData);
}
