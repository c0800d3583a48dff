/*
 * Null-tolerant extension methods on Editor that convert between System.Drawing and System.Windows
 * point types around calls to Editor's own point and interaction methods. Each method checks the
 * editor for null first and returns a default instead: viewport 0, a zero Point3d, a null
 * interaction, or an empty Drawing point.
 */
using Teigha.Geometry;
using Teigha.DatabaseServices;

namespace Teigha.EditorInput
{
  public static class EditorExtension
  {
    public static int GetViewportNumber(this Editor pEditor, System.Drawing.Point pt)
    {
      if (pEditor != null)
      {
        // Drawing.Point holds ints, so the conversion to the double-based Windows point loses
        // nothing.
        System.Windows.Point point = new System.Windows.Point(pt.X, pt.Y);
        return pEditor.GetViewportNumber(point);
      }
      return 0;
    }

    public static Point3d PointToWorld(this Editor pEditor, System.Windows.Point pt, int viewportNumber)
    {
      if (pEditor != null)
        return pEditor.PointToWorld(pt, viewportNumber);
      return new Point3d();
    }

    public static Point3d PointToWorld(this Editor pEditor, System.Windows.Point pt)
    {
      if (pEditor != null)
        return pEditor.PointToWorld(pt);
      return new Point3d();
    }

    public static EditorUserInteraction StartUserInteraction(this Editor editor, System.Windows.Forms.Control modalform)
    {
      if (editor != null)
        return editor.StartUserInteraction(modalform);
      return null;
    }

    public static System.Drawing.Point PointToScreen(this Editor pEditor, Point3d pt, int viewportNumber)
    {
      if (pEditor != null)
      {
        System.Windows.Point point = pEditor.PointToScreen(pt, viewportNumber);
        // The casts truncate toward zero: a screen point of (12.9, -0.5) becomes (12, 0).
        return new System.Drawing.Point((int)point.X, (int)point.Y);
      }
      return new System.Drawing.Point();
    }
  }
}
