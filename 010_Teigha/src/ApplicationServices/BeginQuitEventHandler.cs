/*
 * Signature for begin-quit handlers; its arguments parameter is named Args rather than e.
 */
namespace Teigha.ApplicationServices
{
    public delegate void BeginQuitEventHandler(object sender, BeginQuitEventArgs Args);
}
