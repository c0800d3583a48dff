/*
 * Reads the program's embedded resources the way the program does. Every colour palette is built,
 * the fluid database is loaded, and an export workbook is filled from its template. A data table
 * is also written as CSV. The cover-page test swaps the global app setup and current project and
 * restores them in a finally block.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using Insight.CFD;
using Insight.UserInterface;
using Xunit;

namespace Insight.Tests
{
    /// <summary>
    /// The embedded resources as the program reads them: every colour map of the legend
    /// palettes, the fluid database that start-up loads, and the cover sheet of an export; and a
    /// table exported as CSV.
    /// </summary>
    public class ResourcesTests
    {
        [Fact]
        public void EveryPalette_IsBuilt_AndTheTableMapsReadTheirEnds()
        {
            // Every Colormap value is tried, so a palette without a usable resource fails here.
            foreach (Colormap palette in Enum.GetValues(typeof(Colormap)))
            {
                Assert.Equal(64, ColorMap.GetStandardPalette(palette, 64).Length);
            }

            // viridis runs from (0.267004, 0.004874, 0.329415) to (0.993248, 0.906157, 0.143936).
            var viridis = ColorMap.GetStandardPalette(Colormap.Viridis, 2);
            // The expected bytes match each channel times 255 with the fraction dropped, e.g.
            // 0.143936 × 255 = 36.7 gives 36 and 0.267004 × 255 = 68.1 gives 68.
            Assert.Equal(Color.FromArgb(255, 68, 1, 84), viridis[0]);
            Assert.Equal(Color.FromArgb(255, 253, 231, 36), viridis[1]);
        }

        [Fact]
        public void FluidDatabase_LoadsTheStandardFluids()
        {
            // Fluid.Air and StandardFluids are read only after this load.
            FluidDatabase.InitializeDIPPRDatabase();

            Assert.Equal("AIR", Fluid.Air.Name);
            // Dry air is about 28.96 g/mol; the range leaves room for the database's own figure.
            Assert.InRange(Fluid.Air.MolarMass, 28.5f, 29.5f);
            Assert.Contains(FluidDatabase.StandardFluids.Fluids, f => f.Name == "METHANE");
        }

        [Fact]
        public void CoverPage_FillsTheTemplateSheet()
        {
            // The statics are saved so that the finally block restores them even if building the
            // workbook throws.
            var setup = InsightAppSetup.Singleton;
            var project = Project.Current;
            try
            {
                InsightAppSetup.Singleton = new InsightAppSetup();
                Project.Current = new InFlux.Project();

                // The using block disposes the workbook even when an assertion fails.
                using (var p = Insight.Export.Export.CreateWorkbook(true, "Results"))
                {
                    // The template's sheet at index 1 holds the title in C3, and the application
                    // label and string in C15 and D15.
                    var sheet = p.Workbook.Worksheets[1];
                    Assert.Equal("Results", sheet.Cells["C3"].Value);
                    Assert.Equal("Application : ", sheet.Cells["C15"].Value);
                    Assert.Equal(InsightAppSetup.Singleton.AppString, sheet.Cells["D15"].Value);
                }
            }
            finally
            {
                InsightAppSetup.Singleton = setup;
                Project.Current = project;
            }
        }

        [Fact]
        public void CsvExport_KeepsATextValueWithACommaInItsColumn()
        {
            var table = new DataTable();
            table.Columns.Add("Detector");
            table.Columns.Add("Coverage");
            // The first value holds a comma, so it must come out quoted; the second has none and
            // stays bare.
            table.Rows.Add("Det 1, North", "0.75");
            var csv = new StringWriter();

            Insight.Export.Export.ExportDataTableToCSV(table, csv, true);

            // The output starts with the column names, and every line, the last included, ends
            // with the writer's NewLine.
            Assert.Equal("Detector,Coverage" + csv.NewLine + "\"Det 1, North\",0.75" + csv.NewLine, csv.ToString());
        }
    }
}
