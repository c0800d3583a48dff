/*
 * Adapts the shared viewport to the current CFD project. Mesh picking follows the contour and
 * isosurface flags, and info labels come from the project's monitor points and inflows. The
 * overlay also redraws the project legend, and adding or removing entities is skipped for solver
 * files.
 */
using Insight.CFD;
using Insight.UserInterface;
using Insight.ViewModels;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using devDept.Eyeshot;
using devDept.Geometry;
using surface = devDept.Eyeshot.Entities.SurfaceBase;
using System.Windows.Forms;

namespace InFlux.UserInterface;

public class CFDViewport : InsightViewport, INotifyPropertyChanged
{
    private bool pickToolSelectContours = true;

    internal bool PickToolSelectContours
    {
        get => pickToolSelectContours;
        set
        {
            pickToolSelectContours = value;
            NotifyPropertyChanged("PickToolSelectContours");
        }
    }

    private bool pickToolSelectIsosurfaces = true;

    internal bool PickToolSelectIsosurfaces
    {
        get => pickToolSelectIsosurfaces;
        set
        {
            pickToolSelectIsosurfaces = value;
            NotifyPropertyChanged("PickToolSelectIsosurfaces");
        }
    }

    internal override bool PickToolSelectMeshes
    {
        // Derived rather than stored: true when either flag is set, so contours off with
        // isosurfaces on still yields true.
        get => PickToolSelectIsosurfaces || PickToolSelectContours;
        set
        {
        }
    }

    /// <summary>
    /// Rebuilt on each access as two groups in fixed order, with monitor points first and then all
    /// inflows.
    /// </summary>
    internal override List<List<IInfoLabel>> InfoObjects =>
        [
            CFDProject.CurrentCFDProject.MonitorPoints.ToList<IInfoLabel>(), 
            CFDProject.CurrentCFDProject.AllInflows.ToList<IInfoLabel>()
        ];

    /// <summary>
    /// Runs after base construction, so the most recently created viewport is the one the view
    /// model holds.
    /// </summary>
    public CFDViewport() : base() => InFlux.ViewModels.AppViewModel.Viewport = this;

    internal override void NotifyPropertyChanged(string propertyName) => 
        Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);

    protected override void Overlay()
    {
        base.Overlay();
        // The legend is drawn after the base overlay, so it lands on top; a project without a
        // legend skips this step.
        if (CFDProject.CurrentCFDProject.Legend != null)
            CFDProject.CurrentCFDProject.Legend.Redraw();
    }

    internal override void AddRemoveEntitiesSync<T>(List<T> entities, Layer layer, bool add, bool autoInvalidateViewport = true)
    {
        if (!CFDProject.CurrentCFDProject.IsSolverFile)
            base.AddRemoveEntitiesSync(entities, layer, add, autoInvalidateViewport);
    }

    public event PropertyChangedEventHandler PropertyChanged;
}
