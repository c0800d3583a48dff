namespace Insight.UserInterface
{
using System.ComponentModel;
using devDept.Geometry;

/// <summary>
/// A worker that performs the calculations of the pick tool in the background
/// </summary>
internal class EyeshotPickWorker : BackgroundWorker
    {
    /// <summary>
    /// Gets or sets the PickTool
    /// </summary>
    internal PickTool PickTool { get; set; }

    private Point3D point;

    /// <summary>
    /// Initializes a new instance of the EyeshotPickWorker class.
    /// </summary>
    internal EyeshotPickWorker()
        {
        // RunWorkerCompleted is raised on the thread that started the worker when that thread has
        // a synchronisation context. The PickTool updates therefore run there, not in DoWork.
        this.DoWork += this.EyeshotPickWorker_DoWork;
        this.RunWorkerCompleted += this.EyeshotPickWorker_RunWorkerCompleted;
        }

    /// <summary>
    /// Does the pick tool operation
    /// </summary>
    /// <param name="sender">The worker</param>
    /// <param name="e">Details of the work to do</param>
    private void EyeshotPickWorker_DoWork(object sender, DoWorkEventArgs e)
        {
        // Calculate point
        if (this.PickTool != null && e.Argument is PickMouseEventArgs)
            e.Result = this.PickTool.GetPickPoint(e.Argument as PickMouseEventArgs, false);
        }

    /// <summary>
    /// Completes the pick tool operation.
    /// </summary>
    /// <param name="sender">The worker</param>
    /// <param name="e">Details of the work to do</param>
    private void EyeshotPickWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        // Result stays null when there is no PickTool, when the argument is not a
        // PickMouseEventArgs, or when no point was found. Nothing is updated in that case.
        if (e.Result != null)
            {
            this.point = e.Result as Point3D;
            // A new Point3D stops previewPoint from sharing the instance held in this.point.
            this.PickTool.previewPoint = new Point3D(this.point.X, this.point.Y, this.point.Z);
            this.PickTool.HighlightPreviewPoint();
            this.PickTool.UpdatePreviewPointActions();
            }
        }
    }
}
