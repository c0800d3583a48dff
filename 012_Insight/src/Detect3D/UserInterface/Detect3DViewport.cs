/*
 * Renders the Detect3D main 3D view. It extends the shared viewport with three extra layers for
 * zones, detectors and targets, exposes flame and gas detectors as info-label groups, and draws an
 * on-screen coverage key. The constructor assigns the instance to AppViewModel.Viewport.
 * DrawLegend first measures every label to size the panel, then emits the background and colour
 * swatches in one OpenGL quad batch, then draws the title and labels as text on top. Legend size
 * and swatch colours come from the current project's settings.
 */
using devDept.Eyeshot.Entities;
using Detect3D.ViewModels;
using Insight;
using Insight.UserInterface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using devDept.Eyeshot;
using OpenGL;

namespace Detect3D.UserInterface
{
    public class Detect3DViewport : InsightViewport, INotifyPropertyChanged
    {
        /// <summary>
        /// The three layer properties keep the layer objects created in AddStandardLayers, so
        /// entities can be assigned to them without a lookup by name.
        /// </summary>
        internal devDept.Eyeshot.Layer ZoneLayer { get; set; }
        internal devDept.Eyeshot.Layer DetectorLayer { get; set; }
        internal devDept.Eyeshot.Layer TargetLayer { get; set; }
        /// <summary>
        /// Writes are clamped to the number of colours the project defines, e.g. setting 8 with 5
        /// defined colours stores 5; reads defer to the base getter.
        /// </summary>
        internal override int NumLegendItems
        {
            get { return base.NumLegendItems; }
            set
            {
                this.numLegendItems = Math.Min(value, Project.Current.ProjectSettings.NumDefinedColors);
            }
        }

        /// <summary>
        /// Builds a fresh two-element list on every read, flame detectors first and gas detectors
        /// second, each copied into a new list, so callers get a snapshot of the current project
        /// rather than live collections.
        /// </summary>
        internal override List<List<IInfoLabel>> InfoObjects
        {
            get
            {
                return new List<List<IInfoLabel>>() { Project.Current.FireProject.FlameDetectors.ToList<IInfoLabel>(), Project.Current.GasProject.AllGasDetectors.ToList<IInfoLabel>() };
            }
        }

        public Detect3DViewport() : base()
        {
            // Assigns this instance to AppViewModel.Viewport, replacing any viewport set there
            // before.
            AppViewModel.Viewport = this;
            ViewCubeIcon.Position = coordinateSystemPositionType.TopRight;
        }

        protected override void AddStandardLayers()
        {
            // The base layers are added first, and the zone, detector and target layers are added
            // after them.
            base.AddStandardLayers();

            this.ZoneLayer = new devDept.Eyeshot.Layer("Zones");
            this.DetectorLayer = new devDept.Eyeshot.Layer("Detectors");
            this.TargetLayer = new devDept.Eyeshot.Layer("Targets");

            this.AddLayer(ZoneLayer);
            this.AddLayer(DetectorLayer);
            this.AddLayer(TargetLayer);
        }

        /// <summary>
        /// Overrides the base notification hook so property changes surface through this class's
        /// own PropertyChanged event via the RaiseFromUI helper.
        /// </summary>
        internal override void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged.RaiseFromUI(this, propertyName);
        }

        #region Event invokers

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion


        /// <summary>
        /// Lays out the key against the viewport's right edge. With 4 items the spacing is 20 + 2·3
        /// = 26 and the height is 26·4 + 2·10 = 124, so the panel spans y 20 to 144. If the widest
        /// label measures 200 px, the panel is 3·10 + 20 + 200 = 250 wide and starts at Width −
        /// 270.
        /// </summary>
        internal override void DrawLegend()
        {
            int boxWidth = 20;
            int lineWidth = 3;
            int spacer = boxWidth + 2 * lineWidth;
            int inset = 20;
            int border = 10;
            int height = spacer * NumLegendItems + 2 * border;
            int legendRight = this.Width - inset;
            int legendTop = inset;
            int legendBottom = inset + height;
            int textWidth = 0;
            string modelString;
            // This first pass only measures labels to find the widest; the same label rules are
            // repeated in the drawing pass further down.
            for (int i = 0; i < NumLegendItems; i++)
            {
                if (i == 0)
                {
                    modelString = "Zero Coverage (0ooN)";
                }
                else if (i == 1)
                {
                    modelString = "Coverage of 1 detector (1ooN)";
                }
                else
                {
                    if (i > Project.Current.ProjectSettings.NumDefinedColors - 1)
                    {
                        modelString = "Coverage of " + (i).ToString() + " detectors (" + (i).ToString() + "ooN)";
                    }
                    else
                    {
                        modelString = "Coverage of " + (i).ToString() + " detectors (" + (i).ToString() + "ooN)";
                    }
                }

                textWidth = Math.Max(textWidth,
                    System.Windows.Forms.TextRenderer.MeasureText(modelString, this.legendFont).Width);
            }

            int boxWidthText = 3 * border + boxWidth + textWidth;
            int legendLeft = this.Width - boxWidthText - inset;

            // draw background
            gl.Enable(gl.BLEND);
            // Standard alpha blending lets the alpha of the background and swatch colours show the
            // scene behind them. Channels are divided by 255 to map byte values into OpenGL's 0–1
            // range.
            gl.BlendFunc(gl.SRC_ALPHA, gl.ONE_MINUS_SRC_ALPHA);
            gl.Color4d(legendBackColor.R / 255.0, legendBackColor.G / 255.0, legendBackColor.B / 255.0, legendBackColor.A / 255.0);
            // One Begin/End batch holds every quad. Each group of four vertices is one rectangle,
            // and the Color4d call before a group sets its colour.
            gl.Begin(gl.QUADS);

            gl.Vertex2d(legendLeft, legendTop);
            gl.Vertex2d(legendRight, legendTop);
            // This first rectangle extends past legendBottom by inset + 10 = 30; the second covers
            // exactly the measured panel area.
            gl.Vertex2d(legendRight, legendBottom + inset + 10);
            gl.Vertex2d(legendLeft, legendBottom + inset + 10);

            gl.Vertex2d(legendLeft, legendTop);
            gl.Vertex2d(legendRight, legendTop);
            gl.Vertex2d(legendRight, legendBottom);
            gl.Vertex2d(legendLeft, legendBottom);

            // draw legend boxes
            for (int i = 0; i < NumLegendItems; i++)
            {
                // Indices beyond the defined colour range fall back to the undefined-visibility
                // colour.
                if (i < Project.Current.ProjectSettings.NumDefinedColors)
                {
                    this.quadColor = Project.Current.ProjectSettings.CoverageColors[i];
                }
                else
                {
                    this.quadColor = Project.Current.ProjectSettings.UndefVisibilityColor;
                }

                gl.Color4d(quadColor.R / 255.0, quadColor.G / 255.0, quadColor.B / 255.0, quadColor.A / 255.0);
                // Swatch i starts at legendBottom − 10 − 26·(i+1) + 3 and is 20 px tall. With
                // legendBottom 144, item 0 spans 111–131 and item 3 spans 33–53, so higher counts
                // sit nearer legendTop.
                gl.Vertex2d(legendLeft + border, legendBottom - border - (i + 1) * spacer + lineWidth);
                gl.Vertex2d(legendLeft + border + boxWidth, legendBottom - border - (i + 1) * spacer + lineWidth);
                gl.Vertex2d(legendLeft + border + boxWidth, legendBottom - border - (i + 1) * spacer + lineWidth + boxWidth);
                gl.Vertex2d(legendLeft + border, legendBottom - border - (i + 1) * spacer + lineWidth + boxWidth);
            }

            // After the quad batch closes, the title is drawn bottom-centred at legendBottom
            // across the panel's horizontal middle, followed by one label per swatch.
            gl.End();

            // draw text
            base.DrawText((int)Math.Round(0.5 * (legendLeft + legendRight)), legendBottom, "COVERAGE KEY",
                this.legendFont, System.Drawing.Color.Black, System.Drawing.ContentAlignment.BottomCenter);

            // Each label is left-aligned at legendLeft + 30, 10 px right of its swatch, and
            // centred vertically at the swatch start + 10.
            for (int i = 0; i < NumLegendItems; i++)
            {
                if (i == 0)
                {
                    modelString = "Zero Coverage (0ooN)";
                }
                else if (i == 1)
                {
                    modelString = "Coverage of 1 detector (1ooN)";
                }
                else
                {
                    if (i > Project.Current.ProjectSettings.NumDefinedColors - 1)
                    {
                        modelString = "Coverage of " + (i).ToString() + " detectors (" + (i).ToString() + "ooN)";
                    }
                    else
                    {
                        modelString = "Coverage of " + (i).ToString() + " detectors (" + (i).ToString() + "ooN)";
                    }
                }

                base.DrawText(legendLeft + 2 * border + boxWidth,
                    legendBottom - border - (i + 1) * spacer + lineWidth + (int)Math.Round(0.5 * boxWidth),
                    modelString, this.legendFont, System.Drawing.Color.Black,
                    System.Drawing.ContentAlignment.MiddleLeft);
            }
        }
    }
}
