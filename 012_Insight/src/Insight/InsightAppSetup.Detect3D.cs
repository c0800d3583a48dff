/*
 * Keeps two viewport display settings, each stored through SetAndSave when assigned, and turns the
 * stored silhouette mode into Eyeshot's silhouettesDrawingType for the viewport.
 */
using System.ComponentModel;
using devDept.Eyeshot;

namespace Insight
{
    /// <summary>
    /// Display preferences the detector-mapping screen applies to its viewport when it starts.
    /// </summary>
    public partial class InsightAppSetup
    {
        /// <summary>
        /// Starts as LastFrame until the setter assigns another mode.
        /// </summary>
        SilhoutteMode silhouetteMode = SilhoutteMode.LastFrame;
        [Category("Viewport"), DisplayName("Silhouettes"), Description("When the silhouettes of geometry are drawn.")]
        public SilhoutteMode SilhouetteMode
        {
            get { return silhouetteMode; }
            set { SetAndSave(ref silhouetteMode, value, "SilhouetteMode"); }
        }

        /// <summary>
        /// Left at the float default of 0 until the setter assigns a value.
        /// </summary>
        float smallTriangleSize;
        [Category("Viewport"), DisplayName("Small Triangle Size"), Description("Triangles smaller than this are skipped while the view moves (0 draws all).")]
        public float SmallTriangleSize
        {
            get { return smallTriangleSize; }
            set { SetAndSave(ref smallTriangleSize, value, "SmallTriangleSize"); }
        }

        /// <summary>
        /// Any value other than Always or LastFrame, such as an integer cast to the enum outside
        /// its named members, falls to the default branch and yields None.
        /// </summary>
        internal silhouettesDrawingType ConvertSilhouetteTypes(SilhoutteMode mode)
        {
            switch (mode)
            {
                case SilhoutteMode.Always: return silhouettesDrawingType.Always;
                case SilhoutteMode.LastFrame: return silhouettesDrawingType.LastFrame;
                default: return silhouettesDrawingType.None;
            }
        }
    }
}
