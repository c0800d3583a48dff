/*
 * Signature for Lisp-will-start handlers, taking the sender and LispWillStartEventArgs.
 */
namespace Teigha.ApplicationServices
{
    public delegate void LispWillStartEventHandler(object sender, LispWillStartEventArgs e);
}
