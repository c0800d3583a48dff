using Teigha.Geometry;

namespace Teigha.ApplicationServices
{
  /// <summary>
  /// Holds the event arguments for the Application.BeginDoubleClick event.
  /// </summary>
  public sealed class BeginDoubleClickEventArgs : System.EventArgs
  {
    /// <summary>
    /// Backing value for Location, in global coordinates. The class offers no public way to change
    /// it.
    /// </summary>
    private Point3d m_point;

    /// <summary>
    /// Gets the mouse location the start of the double click operation.
    /// </summary>
    /// <value>3D mouse location in GCS</value>
    public Point3d Location
    {
        get { return m_point; }
    }
  }
}
