/*
 * Signature for drawing-open handlers, taking the sender and DrawingOpenEventArgs.
 */
namespace Teigha.ApplicationServices
{
    public delegate void DrawingOpenEventHandler(object sender, DrawingOpenEventArgs e);
}
