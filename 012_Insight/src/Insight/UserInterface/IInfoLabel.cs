/*
 * Contract for an Eyeshot LeaderAndText info label with its own visibility flag, read-only hover
 * points and a general Visible flag.
 */
using devDept.Eyeshot.Labels;
using Insight.Maths;
using System.Collections.Generic;

namespace Insight.UserInterface
{
    interface IInfoLabel
    {
        bool InfoLabelVisible { get; set; }
        LeaderAndText InfoLabel { get; set; }
        List<LengthPoint3D> HoverPoints { get; }
        bool Visible { get; set; }
    }
}
