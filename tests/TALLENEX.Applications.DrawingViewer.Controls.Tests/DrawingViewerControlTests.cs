/*
 * Tests a WinForms drawing control that, once a drawing is loaded, hosts one DrawingView child
 * holding the graphics device. Each test gets a fresh temp folder and a shown form with the
 * control docked in it. Drawing writes a tiny file holding only a header text, and the helpers
 * reach into the view by reflection: they read its private _gsDevice field and the device's
 * palette and views fields, and they call Control's protected mouse handlers. AnswerDialog answers
 * modal print dialogs from a timer, and a static LoopbackPrinter counts printer jobs. Parallel
 * runs are off for the assembly, since the tests share the global cursor and that static printer.
 */
using System;
using Tests.Shared;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TALLENEX.Applications.DrawingViewer.Controls;
using Teigha.Core;
using Teigha.TD;
using Teigha.TG;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TALLENEX.Applications.DrawingViewer.Controls.Tests
{
    public class DrawingViewerControlTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder, which
        /// Dispose deletes.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "viewer-" + Guid.NewGuid().ToString("N"));
        private readonly Form _form = new Form { Width = 400, Height = 300 };
        private readonly DrawingViewerControl _control = new DrawingViewerControl { Dock = DockStyle.Fill };

        static DrawingViewerControlTests()
        {
            // A static constructor runs once before the first instance, so the printer starts once
            // for the class, with one paper named A4.
            LoopbackPrinter.Start(Tuple.Create("A4", 827, 1169));
        }

        public DrawingViewerControlTests()
        {
            Directory.CreateDirectory(_folder);
            _form.Controls.Add(_control);
            _form.Show();
        }

        public void Dispose()
        {
            _form.Dispose();
            Directory.Delete(_folder, true);
        }

        private string Drawing(string name, string header)
        {
            string file = Path.Combine(_folder, name);
            File.WriteAllText(file, header);
            return file;
        }

        private DrawingView View()
        {
            // Single throws unless there is exactly one DrawingView child, so every call also
            // checks that.
            return _control.Controls.OfType<DrawingView>().Single();
        }

        private OdGsDevice Device()
        {
            // If the private field were renamed, GetField would return null and this line would
            // throw.
            return (OdGsDevice)typeof(DrawingView).GetField("_gsDevice", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(View());
        }

        // Drawing units per pixel of the first view, and the point it looks at.
        private double UnitsPerPixel()
        {
            OdGePoint2d pixels = new OdGePoint2d();
            Device().viewAt(0).getNumPixelsInUnitSquare(new OdGePoint3d(), pixels);
            // Inverting the pixel count along x gives units per pixel: 4 pixels per unit gives
            // 0.25.
            return 1 / pixels.x;
        }

        private OdGePoint3d Target()
        {
            OdGsView view = Device().viewAt(0);
            // Maps the eye-space origin through the view's eye-to-world matrix; the tests compare
            // the result as the view's target.
            return new OdGePoint3d().transformBy(OdAbstractViewPE.cast(view).eyeToWorld(view));
        }

        private void Mouse(string handler, int x, int y, int delta = 0)
        {
            // Calls Control's protected handler of that name, the MouseEventArgs overload, on the
            // view as one left-button press at (x, y); delta matters only for the wheel.
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(MouseEventArgs) }, null)
                .Invoke(View(), new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, delta) });
        }

        // Presses OK or Cancel on the dialog that the action opens, if any (and Cancel on any further
        // one), and tells whether one opened.
        private bool AnswerDialog(DialogResult answer, Action action)
        {
            bool shown = false;
            // A Forms timer ticks on the UI thread through the message loop, so its ticks run
            // while a modal dialog opened by the action is pumping messages.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != _form && f.Modal);
                    if (dialog != null)
                    {
                        (answer == DialogResult.OK && !shown ? dialog.AcceptButton : dialog.CancelButton).PerformClick();
                        // Once one dialog has been answered, shown makes any later one get Cancel,
                        // even when OK was asked for.
                        shown = true;
                    }
                };
                timer.Start();
                action();
            }
            return shown;
        }

        [Theory]
        [InlineData("plan.dwg")]
        [InlineData("PLAN.DWG")]
        public void LoadDrawing_OpensADwgFileAndHandsItsDatabaseToTheDevice(string name)
        {
            // Both casings of the .dwg extension must take the DWG path.
            string file = Drawing(name, "AC1027");

            _control.LoadDrawing(file);

            DrawingView view = View();
            Assert.True(view.IsDWG);
            Assert.Equal(file, view.TDDatabase.getFilename());
            Assert.IsAssignableFrom<OdGsLayoutHelper>(Device());
            Assert.Equal(1, Device().numViews());
        }

        [Theory]
        [InlineData("plan.dgn")]
        [InlineData("notes.txt")]
        public void LoadDrawing_OpensAnyOtherFileAsDgnWithItsModelView(string name)
        {
            string file = Drawing(name, "DGN");

            _control.LoadDrawing(file);

            DrawingView view = View();
            Assert.False(view.IsDWG);
            Assert.Null(view.TDDatabase);
            Assert.Equal(file, view.TGDatabase.getFilename());
            Assert.False(view.TGVectorisedViewId.isNull());
            Assert.IsType<OdGsDeviceForDgModel>(Device());
            Assert.Equal(1, Device().numViews());
        }

        [Fact]
        public void Zoom_InAndOutScaleTheViewByTheZoomFactorAndComeBack()
        {
            _control.LoadDrawing(Drawing("plan.dwg", "AC1027"));
            // The global cursor sits off-centre during both zooms, and the target must still
            // return to where it was after one zoom in and one zoom out.
            Cursor.Position = new Point(300, 200);
            double units = UnitsPerPixel();
            OdGePoint3d target = Target();

            _control.Zoom(DrawingViewerControl.ZoomType.ZoomIn);
            // ZoomIn divides units per pixel by 1.5 and ZoomOut multiplies it back, checked to 9
            // decimals.
            Assert.Equal(units / 1.5, UnitsPerPixel(), 9);
            _control.Zoom(DrawingViewerControl.ZoomType.ZoomOut);
            Assert.Equal(units, UnitsPerPixel(), 9);
            Assert.Equal(target.x, Target().x, 9);
            Assert.Equal(target.y, Target().y, 9);
        }

        [Fact]
        public void Zoom_ExtentsCentresTheViewOnTheModelsGeometry()
        {
            _control.LoadDrawing(Drawing("plan.dgn", "DGN"));
            OdDgMeshFaceLoops mesh = OdDgMeshFaceLoops.createObject();
            mesh.addPoint(new OdGePoint3d(10, 20, 0));
            // The mesh spans (10,20) to (30,60), so the centre of its extents is (20,40).
            mesh.addPoint(new OdGePoint3d(30, 60, 0));
            ((OdDgModel)View().TGVectorisedModelId.safeOpenObject()).addElement(mesh);

            _control.Zoom(DrawingViewerControl.ZoomType.ZoomExtents);

            Assert.Equal(20, Target().x, 9);
            Assert.Equal(40, Target().y, 9);
        }

        [Fact]
        public void Mouse_DragPansOrZoomsByModeAndTheWheelZooms()
        {
            _control.LoadDrawing(Drawing("plan.dwg", "AC1027"));
            double units = UnitsPerPixel();

            Mouse("OnMouseDown", 100, 100);
            Mouse("OnMouseMove", 120, 100);
            // In the default mode a drag pans. Moving 20 pixels right shifts the target from the
            // origin to -20 pixels' worth of units, for example -10 when a pixel is 0.5 units.
            Assert.Equal(-20 * units, Target().x, 9);
            Assert.Equal(0, Target().y, 9);

            _control.MouseMode = DrawingViewerControl.MouseToolMode.Zoom;
            // Switching to zoom mode mid-drag and moving up by the view's full height halves units
            // per pixel, a zoom factor of 2.
            Mouse("OnMouseMove", 120, 100 - View().Height);
            Assert.Equal(units / 2, UnitsPerPixel(), 9);
            Mouse("OnMouseUp", 120, 100 - View().Height);
            Mouse("OnMouseMove", 120, 100);
            Assert.Equal(units / 2, UnitsPerPixel(), 9);

            Mouse("OnMouseWheel", 120, 100, 120);
            // One wheel notch of 120 zooms in by 1.5: units/2 divided by 1.5 gives units/3.
            Assert.Equal(units / 3, UnitsPerPixel(), 9);
        }

        [Fact]
        public void Colours_BackgroundAndShowColoursReachTheDevice()
        {
            _control.LoadDrawing(Drawing("plan.dwg", "AC1027"));

            _control.BackgroundColor = Color.Red;
            // Red (255,0,0) reaches the device as 0x0000FF, with red in the lowest byte.
            Assert.Equal(0x0000FFu, ((OdGsLayoutHelper)Device()).underlyingDevice().getBackgroundColor());
            _control.ShowColors = false;
            // With colours off the background is white whatever colour was chosen; turning colours
            // back on restores the chosen red.
            Assert.Equal(0xFFFFFFu, ((OdGsLayoutHelper)Device()).underlyingDevice().getBackgroundColor());
            _control.ShowColors = true;
            Assert.Equal(0x0000FFu, ((OdGsLayoutHelper)Device()).underlyingDevice().getBackgroundColor());
        }

        [Fact]
        public void LoadDrawing_OfADgnFileKeepsTheBackgroundAndAPaletteThatStandsOutFromIt()
        {
            _control.LoadDrawing(Drawing("plan.dgn", "DGN"));

            // Entry 0 of the private palette must match the white background, and entry 7 must
            // differ from it.
            uint[] palette = (uint[])typeof(OdGsDevice).GetField("palette", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Device());
            Assert.Equal(0xFFFFFFu, Device().getBackgroundColor());
            Assert.Equal(0xFFFFFFu, palette[0]);
            Assert.NotEqual(palette[0], palette[7]);
        }

        [Fact]
        public void Colours_OffGiveViewportBordersTheForegroundOfTheMonoPalette()
        {
            _control.BackgroundColor = Color.Black;
            _control.ShowColors = false;
            _control.LoadDrawing(Drawing("plan.dgn", "DGN"));
            OdGsView second = new OdGsView();
            // An extra view with its border in the background colour is appended to the device's
            // private list; the call below must recolour it to palette entry 7.
            second.setViewportBorderProperties(Device().getBackgroundColor(), 1);
            ((System.Collections.Generic.List<OdGsView>)typeof(OdGsDevice).GetField("views", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Device())).Add(second);

            View().SetViewportBorderProperties(Device(), false);

            uint[] palette = (uint[])typeof(OdGsDevice).GetField("palette", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Device());
            Assert.Equal(palette[7], typeof(OdGsView).GetField("borderColor", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(second));
        }

        [Fact]
        public void LoadDrawing_HandsTheChoicesMadeBeforeToTheNewView()
        {
            _control.BackgroundColor = Color.Red;
            _control.ShowColors = false;
            _control.MouseMode = DrawingViewerControl.MouseToolMode.Zoom;

            // Background, colour and mouse settings made before any drawing is loaded are handed
            // to the view that the load creates.
            _control.LoadDrawing(Drawing("plan.dwg", "AC1027"));

            Assert.Equal(0xFFFFFFu, ((OdGsLayoutHelper)Device()).underlyingDevice().getBackgroundColor());
            Assert.Equal(DrawingViewerControl.MouseToolMode.Zoom, View().MouseMode);
        }

        [Fact]
        public void QuickPrint_PrintsWithoutADialogToTheFileOrThePrinter()
        {
            _control.LoadDrawing(Drawing("plan.dwg", "AC1027"));
            string page = Path.Combine(_folder, "page.ps");

            // QuickPrint to a path writes a PostScript file without opening a dialog; a null path
            // adds one loopback printer job instead.
            Assert.False(AnswerDialog(DialogResult.Cancel, () => _control.QuickPrint(page)));
            Assert.StartsWith("%!PS", File.ReadAllText(page));
            int jobs = LoopbackPrinter.Jobs;
            _control.QuickPrint(null);
            Assert.Equal(jobs + 1, LoopbackPrinter.Jobs);
        }

        [Fact]
        public void Print_PrintsOnlyWhenTheDialogIsConfirmed()
        {
            _control.LoadDrawing(Drawing("plan.dgn", "DGN"));
            string page = Path.Combine(_folder, "page.ps");

            Assert.True(AnswerDialog(DialogResult.Cancel, () => _control.Print(page)));
            Assert.False(File.Exists(page));
            Assert.True(AnswerDialog(DialogResult.OK, () => _control.Print(page)));
            Assert.StartsWith("%!PS", File.ReadAllText(page));
        }

        [Fact]
        public void LoadDrawing_OfAMissingFileFailsAndLeavesNoView()
        {
            _control.LoadDrawing(Drawing("plan.dwg", "AC1027"));

            // A failed load throws and leaves the control with no child view, so a later
            // QuickPrint writes nothing.
            Assert.Throws<OdEdException>(() => _control.LoadDrawing(Path.Combine(_folder, "missing.dwg")));
            Assert.Empty(_control.Controls);
            _control.QuickPrint(Path.Combine(_folder, "page.ps"));
            Assert.False(File.Exists(Path.Combine(_folder, "page.ps")));
        }

        [Fact]
        public void Calls_BeforeAnyDrawingDoNothing()
        {
            _control.Zoom(DrawingViewerControl.ZoomType.ZoomIn);
            _control.BackgroundColor = Color.Black;
            _control.ShowColors = false;
            _control.Print(Path.Combine(_folder, "page.ps"));
            _control.QuickPrint(Path.Combine(_folder, "page.ps"));

            Assert.Empty(_control.Controls);
            Assert.False(File.Exists(Path.Combine(_folder, "page.ps")));
        }

        [Fact]
        public void OldControl_WithoutItsNativeLibraryIgnoresEveryCall()
        {
            // The old control is only checked to take every call without throwing and to keep the
            // background colour it is given.
            using (DrawingViewerControlOld old = new DrawingViewerControlOld())
            {
                _form.Controls.Add(old);
                old.LoadDrawing(Drawing("plan.dwg", "AC1027"));
                old.Zoom(DrawingViewerControlOld.ZoomType.ZoomIn);
                old.BackgroundColor = Color.Black;
                old.QuickPrint();

                Assert.Equal(Color.Black, old.BackgroundColor);
            }
        }
    }
}
