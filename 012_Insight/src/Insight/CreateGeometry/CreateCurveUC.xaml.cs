/*
 * Reuses the polyline tool so that the picked points become a single curve: the preview shows a
 * small circle at each point plus the curve, and adding stores that curve on Line before handing
 * Line to the project.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Insight.Common.Units;
using Insight.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Common;

namespace Insight.CreateGeometry
{
    public partial class CreateCurveUC : CreatePolyLineUC
    {
        public override AddLineViewModel.LineType Type { get { return AddLineViewModel.LineType.Curve; } }

        public CreateCurveUC()
        {
            buttonAddLine.Content = "Add Curve";
        }

        protected override List<Entity> GenerateEntities()
        {
            var ret = new List<Entity>();
            for (int i = 0; i < Points.Count; i++)
                ret.Add(new Circle(ActiveCanvas.Plane, Points[i].DeepClone(), Units.ConvertToStandard(.1, SelectedUnit)));
            // The degree is one less than the point count, so for example four points give one
            // cubic span shaped by all of them.
            ret.Add(new Curve(Points.Count - 1, Points.ToList()));

            foreach (var e in ret)
            {
                e.Color = System.Drawing.Color.Red;
                e.ColorMethod = colorMethodType.byEntity;
                e.LineWeight = 3;
                e.LineWeightMethod = colorMethodType.byEntity;
            }
            return ret;
        }

        protected override void AddLineToProject()
        {
            Line.Visible = false;
            Line.Line = new Curve(Points.Count - 1, Points.ToList());
            Line.Entities = GenerateEntities();
            Line.EntityColor = System.Drawing.Color.Green;
            Line.Visible = true;
            Line.GeomLayer = Project.Current.GeometryProject.Geometry.LayerViewModels.First(lvm => lvm == Project.Current.GeometryProject.ActiveLayer); ;
            Project.Current.GeometryProject.Geometry.HandleNewCGLine(Line);
            LineAdded?.Invoke(this, new LineEventArgs(Line));
        }
        public override event EventHandler<LineEventArgs> LineAdded;
    }
}
