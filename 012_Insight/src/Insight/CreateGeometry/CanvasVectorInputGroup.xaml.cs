/*
 * Edits one CanvasVector3D through three number boxes, a unit selector and an interactive pick
 * tool. Each user edit builds a whole new vector from the boxes and assigns it to SelectedVector,
 * and the dependency property callbacks write the vector's values back into the boxes. The
 * holdPointUpdate flag marks those programmatic writes, so the box handlers skip them instead of
 * rebuilding the vector again. DisplaySystemType decides whether the box values are read and shown
 * as global or canvas coordinates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Insight.UserInterface;

using System.Windows.Threading;
using Insight.Common.Units;
using System.ComponentModel;
using Insight.Maths;


namespace Insight.CreateGeometry
{
  public partial class CanvasVectorInputGroup : UserControl
  {
    internal CanvasVector3D SelectedVector { get { return (CanvasVector3D)GetValue(SelectedVectorProperty); } set { SetValue(SelectedVectorProperty, value); } }
    internal static readonly DependencyProperty SelectedVectorProperty = DependencyProperty.Register("SelectedVector", typeof(CanvasVector3D), typeof(CanvasVectorInputGroup), new PropertyMetadata(OnSelectedVectorChanged));
    internal bool IncludeGeometryPoints { get { return (bool)GetValue(IncludeGeometryPointsProperty); } set { SetValue(IncludeGeometryPointsProperty, value); } }
    internal static readonly DependencyProperty IncludeGeometryPointsProperty = DependencyProperty.Register("IncludeGeometryPoints", typeof(bool), typeof(CanvasVectorInputGroup));

    internal SystemType DisplaySystemType { get { return (SystemType)GetValue(DisplaySystemTypeProperty); } set { SetValue(DisplaySystemTypeProperty, value); } }
    internal static readonly DependencyProperty DisplaySystemTypeProperty = DependencyProperty.Register("DisplaySystemType", typeof(SystemType), typeof(CanvasVectorInputGroup), new PropertyMetadata(OnDisplaySystemTypeChanged));

    internal Canvas Canvas { get { return (Canvas)GetValue(CanvasProperty); } set { SetValue(CanvasProperty, value); } }
    internal static readonly DependencyProperty CanvasProperty = DependencyProperty.Register("Canvas", typeof(Canvas), typeof(CanvasVectorInputGroup));

    /// <summary>
    /// Falls back to the project's active canvas when no Canvas is bound.
    /// </summary>
    internal Canvas SelectedCanvas
    {
      get
      {
        if(Canvas != null) { return Canvas; }
        else { return Project.Current.GeometryProject.ActiveCanvas; }
      }
    }

    /// <summary>
    /// True only while a callback writes the boxes itself; each edit handler returns early while it
    /// is set.
    /// </summary>
    bool holdPointUpdate = false;

    public CanvasVectorInputGroup()
    {
      InitializeComponent();

      // Returning here in the designer means no vector is created, because the vector's
      // constructor reads the current project.
      if(DesignerProperties.GetIsInDesignMode(this)) { return; }

      SelectedVector = new CanvasVector3D();

      LayoutRoot.DataContext = this;
    }

    private static void OnDisplaySystemTypeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      CanvasVectorInputGroup control = sender as CanvasVectorInputGroup;
      SystemType system = (SystemType)e.NewValue;

      if(control.SelectedVector != null)
      {
        // Only the reported frame of the existing vector changes. The boxes are refilled with its
        // values in that frame, and no new vector is built.
        control.SelectedVector.UseGlobal = system == SystemType.Global;
        control.holdPointUpdate = true;
        control.nTextBoxXCoord.Value = control.SelectedVector.DisplayValueX;
        control.nTextBoxYCoord.Value = control.SelectedVector.DisplayValueY;
        control.nTextBoxZCoord.Value = control.SelectedVector.DisplayValueZ;
        control.holdPointUpdate = false;
      }
    }

    private static void OnSelectedVectorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      CanvasVectorInputGroup control = sender as CanvasVectorInputGroup;
      CanvasVector3D vector = e.NewValue as CanvasVector3D;

      if(vector != null)
      {
        control.holdPointUpdate = true;
        control.nTextBoxXCoord.Value = vector.DisplayValueX;
        control.nTextBoxYCoord.Value = vector.DisplayValueY;
        control.nTextBoxZCoord.Value = vector.DisplayValueZ;
        control.holdPointUpdate = false;
        control.unitSelector.SelectedUnit = vector.Unit;
      }
    }

    private void nTextBoxXCoord_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if(holdPointUpdate) { return; }

      // A missing vector is replaced by a default one, so renewSelectedVector can read its unit.
      if(SelectedVector == null) { SelectedVector = new CanvasVector3D(); }

      renewSelectedVector();
    }

    private void nTextBoxYCoord_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if(holdPointUpdate) { return; }

      if(SelectedVector == null) { SelectedVector = new CanvasVector3D(); }

      renewSelectedVector();
    }

    private void nTextBoxZCoord_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if(holdPointUpdate) { return; }

      if(SelectedVector == null) { SelectedVector = new CanvasVector3D(); }

      renewSelectedVector();
    }

    private void unitSelector_UnitChanged(object sender, EventArgs e)
    {
      if(holdPointUpdate) { return; }

      if(SelectedVector == null) { SelectedVector = new CanvasVector3D(); }
      // The box numbers are kept and read again in the new unit. A box showing 1500 in
      // millimetres, switched to metres, yields 1500 metres, not 1.5.
      SelectedVector.Unit = unitSelector.SelectedUnit;
      pickCanvasTool.Unit = unitSelector.SelectedUnit;

      renewSelectedVector();
    }

    private void renewSelectedVector()
    {
      // Box values are in the vector's unit, so they are first converted to standard units. In the
      // canvas system they are taken as canvas coordinates, and the constructor turns them into
      // global ones. Assigning a new object fires OnSelectedVectorChanged, which rewrites the
      // boxes under the hold flag.
      SelectedVector = new CanvasVector3D(
        x: Insight.Common.Units.Units.ConvertToStandard(nTextBoxXCoord.Value, SelectedVector.Unit),
        y: Insight.Common.Units.Units.ConvertToStandard(nTextBoxYCoord.Value, SelectedVector.Unit),
        z: Insight.Common.Units.Units.ConvertToStandard(nTextBoxZCoord.Value, SelectedVector.Unit),
        unit: SelectedVector.Unit,
        canvas: SelectedCanvas,
        inputValuesAreGlobal: DisplaySystemType == SystemType.Global,
        displayGlobal: DisplaySystemType == SystemType.Global);
    }

    private void pickCanvasTool_Completed(object sender, EventArgs e)
    {
      // A pick without both end points leaves the vector as it was.
      if(pickCanvasTool.StartPoint == null) { return; }
      if(pickCanvasTool.EndPoint == null) { return; }

      // End minus start gives the picked vector in global coordinates. It is passed through with
      // no unit conversion while the current unit is kept, and only the display frame follows
      // DisplaySystemType.
      SelectedVector = new CanvasVector3D(
        x: pickCanvasTool.EndPoint.X - pickCanvasTool.StartPoint.X,
        y: pickCanvasTool.EndPoint.Y - pickCanvasTool.StartPoint.Y,
        z: pickCanvasTool.EndPoint.Z - pickCanvasTool.StartPoint.Z,
        unit: SelectedVector.Unit,
        canvas: SelectedCanvas,
        inputValuesAreGlobal: true,
        displayGlobal: DisplaySystemType == SystemType.Global);
    }
  }
}
