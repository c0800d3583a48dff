/*
 * Subclasses the Eyeshot coordinate system icon so it draws coloured arrows with blank labels. It
 * copies each label's on-screen position into its own properties, which other code can read. The
 * copies are made at construction and again at the start of every Draw call.
 */
using System.Drawing;
using System.Windows.Media;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using Insight.Common;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using Point = System.Drawing.Point;

namespace Insight.UserInterface
{
    /// <summary>
    /// A CoordinateSystemIcon with red, green and blue arrows and no axis label text,
    /// which keeps track of the on-screen positions of its axis labels
    /// </summary>
    internal class CustomCoordinateSystemIcon : CoordinateSystemIcon
    {
        /// <summary>
        /// These are snapshots that are refreshed only in the constructor and in Draw.
        /// </summary>
        internal Point XLabelOnScreenPosition { get; set; }
        internal Point YLabelOnScreenPosition { get; set; }
        internal Point ZLabelOnScreenPosition { get; set; }

        internal CustomCoordinateSystemIcon()
        {
            ArrowColorX = Color.Red;
            ArrowColorY = Color.Green;
            ArrowColorZ = Color.Blue;

            // The label texts are emptied, but the label objects still have screen positions that
            // are tracked below.
            labelAxisX.Text = "";
            labelAxisY.Text = "";
            labelAxisZ.Text = "";

            XLabelOnScreenPosition = labelAxisX.OnScreenPosition; 
            YLabelOnScreenPosition = labelAxisY.OnScreenPosition; 
            ZLabelOnScreenPosition = labelAxisZ.OnScreenPosition; 
        }

        public override void Draw()
        {
            // The positions are copied before base.Draw runs, so they hold whatever values the
            // labels had before this draw.
            XLabelOnScreenPosition = labelAxisX.OnScreenPosition;
            YLabelOnScreenPosition = labelAxisY.OnScreenPosition;
            ZLabelOnScreenPosition = labelAxisZ.OnScreenPosition;

            base.Draw();
        }
    }
}
