/*
 * Checks for exactly one argument, loads that drawing into a viewer that fills an 800 by 600 form,
 * and runs the form; exit code 2 means bad usage, 1 a failed load and 0 a normal close.
 */
using System;
using System.Windows.Forms;
using TALLENEX.Applications.DrawingViewer.Controls;

namespace DrawingViewerExample
{
    /// <summary>
    /// Shows the DWG or DGN drawing named on the command line in a DrawingViewerControl.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on its UI thread.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: DrawingViewerExample.exe drawing.dwg|drawing.dgn");
                return 2;
            }
            Form form = new Form { Text = args[0], Width = 800, Height = 600 };
            DrawingViewerControl viewer = new DrawingViewerControl { Dock = DockStyle.Fill };
            form.Controls.Add(viewer);
            try
            {
                // The load happens before Application.Run, so a failed load exits without ever
                // showing the window.
                viewer.LoadDrawing(args[0]);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(args[0] + ": " + ex.Message);
                return 1;
            }
            Console.WriteLine("Opened " + args[0]);
            Application.Run(form);
            return 0;
        }
    }
}
