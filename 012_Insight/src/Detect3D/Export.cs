/*
 * Writes the current project's detector, zone and optimization data to report files: PDF tables
 * through iTextSharp, CSV rows through CsvFileWriter, Excel workbooks through OfficeOpenXml, and
 * DWG and DGN drawings through Teigha, using Eyeshot meshes for the geometry. Each top-level
 * export method builds its output from the project model or from the lists passed in, writes or
 * closes it at the given path, and then shows a confirmation. Most of them catch exceptions and
 * pass them to HandleFileSavingException. Smaller helpers each append one block of cells. In Excel
 * they share position through a ref row counter, and in PDF through the table's fixed column
 * count, so the order of the calls sets the order of the rows. Fonts, BorderColor, pageSize and
 * the document and workbook factories come from the base Export class.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Drawing;

using iTextSharp.text;
using iTextSharp.text.pdf;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Drawing.Chart;
using OfficeOpenXml.Style;
using Teigha.Core;
using Teigha.TG;
using Teigha.TD;

using Insight;
using Insight.Common;
using Insight.Common.Units;
using Insight.Export;
using Insight.Geometry;
using Insight.Geometry.Readers;
using Insight.Optimization;

using devDept.Geometry;
using devDept.Eyeshot.Entities;

using Detect3D.FireMapping;
using Detect3D.GasMapping;

namespace Detect3D
{
    /// <summary>
    /// Static exporters layered over the base Insight.Export.Export class. Every member here is
    /// static, so unqualified names such as CreateDocument, pageSize, TableTextFont, CreateWorkbook
    /// and ShowFileSaveConfirmation resolve to members inherited from that base. Methods read
    /// Project.Current directly unless they take a project or data lists as parameters.
    /// </summary>
    class Export : Insight.Export.Export
    {

        #region PDF Exports

        /// <summary>
        /// Exports the target visibility results to the given path
        /// </summary>
        /// <param name="path"></param>
        internal static void ExportTargets(string path)
        {
            // The whole export sits in one try. A failure while opening the file, building the
            // table or closing the document goes to HandleFileSavingException, and in that case
            // the confirmation at the end is never reached.
            try
            {
                // This margin is passed to ProjectHeaderTable and also taken off the page width
                // for the results table, so both tables get the same width. The layout-only
                // exports use ProjectHeaderTable's default of 80 instead.
                float margin = 40;

                // A null document ends the export before anything is added or confirmed, and no
                // error is raised from here.
                var document = CreateDocument(path);
                if (document == null)
                    return;
                // An iTextSharp document must be opened before any content is added, and it must
                // be closed before the file is complete. That is why Open comes before the first
                // Add and Close comes before the confirmation.
                document.Open();

                // The project header goes in first so that it heads the page, above the visibility
                // grid.
                document.Add(ProjectHeaderTable("Target Visibility Report", margin));

                // add target visbility header
                int numCols = Project.Current.FireProject.Targets.Count + 1;
                // There is one column for detector names plus one per target. For example, three
                // targets give four columns. A PdfPTable starts a new row every numCols cells, so
                // the header helper and each row helper must add exactly numCols cells or later
                // rows shift sideways.
                PdfPTable table = new PdfPTable(numCols);
                float[] widths = new float[numCols];
                widths[0] = 2;
                for (int i = 1; i < numCols; i++)
                    widths[i] = 1;
                table.TotalWidth = pageSize.Width - margin;
                // The header row is added before any detector row, so it becomes the first row of
                // the table.
                AddTargetTableHeader(table);

                // losdd target visbility results
                foreach (var d in Project.Current.FireProject.FlameDetectors.Where(d => d.Enabled))
                {
                    AddTargetResultsRow(table, d);
                }

                // The table is added once all rows are in place, and the document is then closed
                // to finish the file.
                document.Add(table);
                document.Close();

                // The confirmation is reached only after Close has returned without throwing.
                ShowFileSaveConfirmation(path);
            }
            catch (Exception e)
            {
                // Any exception from the steps above, including file access errors, ends up here
                // instead of reaching the caller.
                HandleFileSavingException(e);
            }
        }
        #endregion

        #region CSV Exports


        /// <summary>
        /// Exports the target visibility results to the given path
        /// </summary>
        /// <param name="path"></param>
        internal static void ExportTargetsCSV(string path)
        {

            // The writer lives inside the try, so an exception while creating the file or writing
            // a row is also handled by HandleFileSavingException.
            try
            {
                // The using block disposes the writer before the confirmation at the end. The file
                // is therefore finished and released by the time the user is told it was saved.
                using (var writer = new CsvFileWriter(path))
                {

                    // add title
                    var row = new CsvRow() { "Target Visibility Report" };
                    // Each WriteRow call emits one CSV line. The code then replaces the row object
                    // with a new CsvRow rather than clearing it, so cells never carry over from
                    // one line to the next.
                    writer.WriteRow(row);

                    // add project title
                    row = new CsvRow();
                    // When the project title is an empty string, the title line is skipped. The
                    // row variable is still a fresh, empty CsvRow at this point, so the next line
                    // starts clean either way.
                    if (Project.Current.ProjectTitle != "")
                    {
                        row.Add(Project.Current.ProjectTitle);
                        writer.WriteRow(row);
                        row = new CsvRow();
                    }

                    // add report snippets
                    row.Add("Auto-generated report from Detect3D (www.vendor.example)");
                    writer.WriteRow(row);
                    row = new CsvRow();
                    // A single DateTime.Now value feeds both stamps, so the date and the time
                    // cannot disagree if the clock passes midnight between them. "D" and "t" are
                    // the .NET long-date and short-time patterns for the current culture.
                    var today = DateTime.Now;
                    row.Add("Date Stamp : " + today.ToString("D"));
                    writer.WriteRow(row);
                    row = new CsvRow() { "Time Stamp : " + today.ToString("t") };
                    writer.WriteRow(row);
                    row = new CsvRow();

                    // The header line is the label cell followed by target names in the order of
                    // the Targets list. The detector rows below walk the same list, so each YES or
                    // NO lands under the right name.
                    var targetNames = new List<string>() { "Flame Detectors" };
                    foreach (var target in Project.Current.FireProject.Targets)
                    {
                        targetNames.Add(target.Name);
                    }

                    // Copies the collected header names into the row one cell at a time. With two
                    // targets, the line has three cells.
                    for (var i = 0; i < targetNames.Count; i++)
                        row.Add(targetNames[i]);

                    writer.WriteRow(row);

                    // Every flame detector is listed here, whether or not it is enabled.
                    foreach (var d in Project.Current.FireProject.FlameDetectors)
                    {
                        row = new CsvRow() { d.Name };
                        foreach (var target in Project.Current.FireProject.Targets)
                        {
                            // Visibility is asked once per target, in the header's target order.
                            // That gives each detector line the same number of cells as the header
                            // line.
                            string can = target.IsVisisbleTo(d) ? "YES" : "NO";
                            row.Add(can);
                        }
                        
                        writer.WriteRow(row);
                    }
                }
                // Reached only after the using block has closed the file without an exception.
                ShowFileSaveConfirmation(path);
            }
            catch (Exception e)
            {
                // Any exception from creating the file or writing a row is reported here, and no
                // confirmation is shown.
                HandleFileSavingException(e);
            }
        }
        #endregion

        #region Table Handling

        /// <summary>
        /// Adds a target visbility row to the given iTextSharp.text table. 
        /// </summary>
        /// <param name="table"></param>
        /// <param name="detector"></param>
        internal static void AddTargetResultsRow(PdfPTable table, FlameDetector detector)
        {
            // The first cell holds the detector name. Only its bottom border is drawn, in
            // BorderColor, so the rows are separated by single lines.
            PdfPCell cell = new PdfPCell(new Phrase(detector.Name, TableTextFont))
            {
                BorderColor = BorderColor,
                Border = PdfPCell.BOTTOM_BORDER,
                Padding = 10
            };
            // Adding this cell starts the row, and the loop below adds Targets.Count further
            // cells. That gives Targets.Count + 1 cells in total, which is the column count set by
            // ExportTargets.
            table.AddCell(cell);

            foreach(var target in Project.Current.FireProject.Targets)
            {
                // IsVisisbleTo decides each cell. The result is shown as the text YES or NO rather
                // than a symbol, so it survives copying out of the PDF.
                string isVisible = (target.IsVisisbleTo(detector)) ? "YES" : "NO";

                // Value cells are centred under their target headers and keep the same bottom-only
                // border as the name cell, so each row reads as one underlined line.
                cell = new PdfPCell(new Phrase(isVisible, TableTextFont))
                {
                    BorderColor = BorderColor,
                    Border = PdfPCell.BOTTOM_BORDER,
                    HorizontalAlignment = Element.ALIGN_CENTER,
                    Padding = 10
                };
                table.AddCell(cell);
            }
        }

        /// <summary>
        /// Adds a target header to the given iTextSharp.text table. 
        /// </summary> 
        /// <param name="table"></param> 
        internal static void AddTargetTableHeader(PdfPTable table)
        {
            // The list starts with the label of the detector column and then gets one name per
            // target. Its length is therefore Targets.Count + 1, which equals the loop bound
            // below.
            var headerNames = new List<string>() { "Flame Detectors" };
            foreach (var target in Project.Current.FireProject.Targets)
            {
                headerNames.Add(target.Name);
            }

            // The loop bound is recomputed from the target list, not taken from headerNames. The
            // two are equal only because exactly one name was added per target.
            for (var i = 0; i < Project.Current.FireProject.Targets.Count + 1; i++)
            {
                // Header cells get both a top and a bottom border in black. This sets them apart
                // from the BorderColor bottom lines of the result rows.
                var cell = new PdfPCell(new Phrase(headerNames[i]))
                {
                    Border = PdfPCell.BOTTOM_BORDER + PdfPCell.TOP_BORDER,
                    BorderColor = BaseColor.Black,
                    VerticalAlignment = Element.ALIGN_MIDDLE,
                    HorizontalAlignment = Element.ALIGN_CENTER,
                    Padding = 10,
                };
                table.AddCell(cell);
            }
        }

        /// <summary>
        /// Exports the zone coverage data in the given list to the given file path
        /// </summary>
        /// <param name="path"></param>
        /// <param name="zones"></param>
        internal static void ExportZoneCoverage(string path, List<CommonZone> zones)
        {
            // The margin is taken off the page width for both tables and the project header, so
            // all three are the same width.
            float margin = 40;

            // The report kind comes from the first zone alone, so the list must hold at least one
            // zone. An empty list throws here. This method has no try of its own, so that
            // exception and any later ones propagate to the caller.
            bool isFireZone = zones[0] is FireZone;
            var document = CreateDocument(path);
            if (document == null)
                return;
            document.Open();

            // For example, a fire zone list gives the title "Flame Detector Coverage" and a gas
            // list gives "Gas Detector Coverage".
            document.Add(ProjectHeaderTable((isFireZone? "Flame" : "Gas") + " Detector Coverage", margin));

            // add zones
            PdfPTable table = new PdfPTable(5);
            // Five columns hold the zone name and four coverage levels. Widths of 2:1:1:1:1 give
            // the name column two sixths of the table and each level one sixth.
            table.SetWidths(new float[] { 2f, 1f, 1f, 1f, 1f });
            // KeepTogether asks iTextSharp to move the table to a new page rather than split it,
            // if it fits on one page.
            table.KeepTogether = true;
            table.TotalWidth = pageSize.Width - margin;
            AddCoverageTableHeader(table, isFireZone);
            // Each zone adds one totals row followed by one indented row per visible risk grade
            // that has coverage.
            foreach (var zone in zones)
            {
                AddZoneStats(table, zone, isFireZone);
            }

            document.Add(table);

            // subzones
            bool hasLicenses = Detect3DAppSetup.Singleton.AppMode == AppMode.Viewing && Project.Current.Zones.Any(z => z.License != null);
            // The subzone table is written unless the app is in zone-licensing mode or is viewing
            // a project with licensed zones. In any other case a second table follows the first.
            if (!(Detect3DAppSetup.Singleton.AppMode == AppMode.ZoneLicensing || hasLicenses))
            {
                // This uses the same five columns, widths and header as the first table, so the
                // two line up on the page.
                PdfPTable table2 = new PdfPTable(5);
                table2.SetWidths(new float[] { 2f, 1f, 1f, 1f, 1f });
                table2.KeepTogether = true;
                table2.TotalWidth = pageSize.Width - margin;
                AddCoverageTableHeader(table2, isFireZone);
                foreach (var zone in zones)
                {
                    AddSubzoneStats(table2, zone, isFireZone);
                }

               document.Add(table2);
            }

            // Close finishes the file before the confirmation is shown.
            document.Close();

            ShowFileSaveConfirmation(path);
        }
        #endregion

        #region CSV Handling

        /// <summary>
        /// Exports the report into a given CSV file
        /// </summary>
        /// <param name="path"></param>
        internal static void ExportZoneCoverageCSV(string path, List<CommonZone> zones)
        {
            // The report kind is read before the try, so an empty list throws to the caller before
            // any file is created.
            bool isFireZone = zones[0] is FireZone;

            try
            {
                using (var writer = new CsvFileWriter(path))
                {

                    // add title

                    var row = new CsvRow() { (isFireZone ? "Flame" : "Gas") + " Detector Coverage" };
                    writer.WriteRow(row);

                    // add project title
                    row = new CsvRow();
                    if (Project.Current.ProjectTitle != "")
                    {
                        row.Add(Project.Current.ProjectTitle);
                        writer.WriteRow(row);
                        row = new CsvRow();
                    }

                    // add report snippets
                    row.Add("Auto-generated report from Detect3D (www.vendor.example)");
                    writer.WriteRow(row);
                    row = new CsvRow();
                    var today = DateTime.Now;
                    row.Add("Date Stamp : " + today.ToString("D"));
                    writer.WriteRow(row);
                    row = new CsvRow() { "Time Stamp : " + today.ToString("t") };
                    writer.WriteRow(row);
                    row = new CsvRow();
                    // These are the PDF header texts without the line breaks, which would not
                    // belong inside a single CSV cell.
                    var headerNames = new string[] { "Fire Zone", "Zero (0ooN)", "1 or more (>= 1ooN)", "2 or more (>= 2ooN)", "3 or more (>= 3ooN)" };
                    if (!isFireZone)
                        headerNames[0] = "Gas Zone";
                    // Five header cells go out. Each zone line below adds 1 +
                    // CoverageResults.Levels cells, so the columns match when Levels is 4.
                    for (var i = 0; i < 5; i++)
                        row.Add(headerNames[i]);

                    writer.WriteRow(row);

                    foreach (var zone in zones)
                    {
                        // Each value is formatted with StringFormat(1) and written as text with a
                        // " %" suffix. It is not a numeric cell.
                        row = new CsvRow() { zone.Name };
                        CoverageResults gradedCoverage;
                        for (int i = 0; i < CoverageResults.Levels; i++)
                        {
                            row.Add(zone.Coverage[i].StringFormat(1) + " %");
                        }
                        writer.WriteRow(row);

                        gradedCoverage = new CoverageResults();
                        // Risk-grade lines are taken by position. RiskGrades[i] gives the label
                        // and RiskGradeCoverage[i] gives the values, so both lists need at least
                        // four entries and must be in the same order. Hidden grades are not
                        // skipped here, unlike in the PDF and Excel exports.
                        for (int i = 0; i < 4; i++)
                        {
                            row = new CsvRow() { Project.Current.RiskGrades[i].Name };
                            gradedCoverage = zone.RiskGradeCoverage[i];
                            for (int j = 0; j < CoverageResults.Levels; j++)
                                row.Add(gradedCoverage[j].StringFormat(1) + " %");
                            writer.WriteRow(row);
                        }
                    }
                }
                ShowFileSaveConfirmation(path);
            }
            catch (Exception e)
            {
                HandleFileSavingException(e);
            }
        }
        #endregion

        #region Table Handling

        /// <summary>
        /// Adds a table header to the given iTextSharp.text table. 
        /// </summary>
        /// <param name="table"></param>
        internal static void AddCoverageTableHeader(PdfPTable table, bool isFireZone)
        {
            // The "\n" inside a label splits it over two lines within the header cell. Only the
            // first column changes between fire and gas reports.
            var headerNames = new string[] { "Fire Zone", "Zero\n(0ooN)", "1 or more\n(>= 1ooN)", "2 or more\n(>= 2ooN)", "3 or more\n(>= 3ooN)" };
            if (!isFireZone)
                headerNames[0] = "Gas Zone";

            // Exactly five cells are added, which fills one full row of the five-column coverage
            // table.
            for (var i = 0; i < 5; i++)
            {
                var cell = new PdfPCell(new Phrase(headerNames[i]))
                {
                    Border = PdfPCell.BOTTOM_BORDER + PdfPCell.TOP_BORDER,
                    BorderColor = BaseColor.Black,
                    VerticalAlignment = Element.ALIGN_MIDDLE,
                    HorizontalAlignment = Element.ALIGN_CENTER,
                    Padding = 10
                };
                table.AddCell(cell);
            }
        }

        /// <summary>
        /// Adds a zone row to the given iTextSharp.text table. 
        /// </summary>
        /// <param name="table"></param>
        /// <param name="zone"></param>
        internal static void AddZoneStats(PdfPTable table, CommonZone zone, bool isFireZone, bool lastInTable = false)
        {
            // The zone totals row uses the sub-title font, and the risk-grade rows below use the
            // plain text font with an indent. This makes the grouping visible.
            PdfPCell cell = new PdfPCell(new Phrase(zone.Name, TableSubTitleFont))
            {
                BorderColor = BorderColor,
                Border = PdfPCell.BOTTOM_BORDER,
                Padding = 10
            };
            table.AddCell(cell);
            
            CoverageResults gradedCoverage;

            // The name cell plus Levels value cells must add up to the table's five columns, so
            // this relies on Levels being 4.
            for (var i = 0; i < CoverageResults.Levels; i++)
            {
                cell = new PdfPCell(new Phrase(zone.Coverage[i].StringFormat(1) + " %", TableSubTitleFont))
                {
                    BorderColor = BorderColor,
                    Border = PdfPCell.BOTTOM_BORDER,
                    HorizontalAlignment = Element.ALIGN_CENTER,
                    Padding = 10
                };
                table.AddCell(cell);
                
            }
            // Rows follow the order of the project's RiskGrades list, not the order of the zone's
            // coverage list.
            BaseColor color = BaseColor.Black;
            int i2 = 0;
            foreach(var rg in Project.Current.RiskGrades)
            {
                // Hidden grades are skipped, and so are grades with no coverage entry on this
                // zone.
                if (rg.IsHidden)
                    continue;
                if (!zone.RiskGradeCoverage.Any(g => g.AssociatedRiskGrade == rg))
                    continue;

                // If several coverage entries point to the same grade, only the first is reported.
                gradedCoverage = zone.RiskGradeCoverage.First(g => g.AssociatedRiskGrade == rg);

                // i2 counts the grade rows written so far. When it equals the number of coverage
                // entries, that row gets a black bottom line that closes the zone's block. For
                // example, with three entries all shown, rows 1 and 2 get BorderColor and row 3
                // gets black.
                i2++;
                color = i2 == zone.RiskGradeCoverage.Count ? BaseColor.Black : BorderColor;
                // The leading spaces indent the grade name under its zone in the first column.
                cell = new PdfPCell(new Phrase("       " + gradedCoverage.AssociatedRiskGrade.Name, TableTextFont))
                {
                    BorderColor = color,
                    Border = PdfPCell.BOTTOM_BORDER,
                    Padding = 10
                };
                table.AddCell(cell);

                // All value cells share the row's border colour, so the closing black line runs
                // across the whole row.
                for (int j = 0; j < CoverageResults.Levels; j++)
                {
                    cell = new PdfPCell(new Phrase(gradedCoverage[j].StringFormat(1) + " %", TableTextFont))
                    {
                        BorderColor = color,
                        Border = PdfPCell.BOTTOM_BORDER,
                        HorizontalAlignment = Element.ALIGN_CENTER,
                        Padding = 10
                    };
                    table.AddCell(cell);
                }
            }
        }

        /// <summary>
        /// Adds a zone row to the given iTextSharp.text table. 
        /// </summary>
        /// <param name="table"></param>
        /// <param name="zone"></param>
        internal static void AddSubzoneStats(PdfPTable table, CommonZone zone, bool isFireZone, bool lastInTable = false)
        {
            // The subzone table repeats the zone totals row first, with the same font and border
            // as in AddZoneStats.
            PdfPCell cell = new PdfPCell(new Phrase(zone.Name, TableSubTitleFont))
            {
                BorderColor = BorderColor,
                Border = PdfPCell.BOTTOM_BORDER,
                Padding = 10
            };
            table.AddCell(cell);

            CoverageResults gradedCoverage;
            for (int i = 0; i < CoverageResults.Levels; i++)
            {
                cell = new PdfPCell(new Phrase(zone.Coverage[i].StringFormat(1) + " %", TableSubTitleFont))
                {
                    BorderColor = BorderColor,
                    Border = PdfPCell.BOTTOM_BORDER,
                    HorizontalAlignment = Element.ALIGN_CENTER,
                    Padding = 10
                };
                table.AddCell(cell);
            }

            BaseColor color = BaseColor.Black;

            // One indented row is written per subzone of the zone's BaseZone. Only the last one
            // gets the black closing border. For example, with two subzones, index 0 gets
            // BorderColor and index 1 gets black. A zone with no subzones shows only its totals
            // row.
            for(int i = 0; i < zone.BaseZone.Subzones.Count; i++)
            {
                var subzone = zone.BaseZone.Subzones[i];
                color = i == zone.BaseZone.Subzones.Count - 1 ? BaseColor.Black : BorderColor;
                cell = new PdfPCell(new Phrase("       " + subzone.FireMappingCoverage.Name, TableTextFont))
                {
                    BorderColor = color,
                    Border = PdfPCell.BOTTOM_BORDER,
                    Padding = 10
                };
                table.AddCell(cell);

                // Values come from the fire or gas coverage object of the subzone, depending on
                // the zone's kind.
                gradedCoverage = zone.IsFireZone? subzone.FireMappingCoverage : subzone.GasMappingCoverage;
                for (int j = 0; j < CoverageResults.Levels; j++)
                {
                    cell = new PdfPCell(new Phrase(gradedCoverage[j].StringFormat(1) + " %", TableTextFont))
                    {
                        BorderColor = color,
                        Border = PdfPCell.BOTTOM_BORDER,
                        HorizontalAlignment = Element.ALIGN_CENTER,
                        Padding = 10
                    };
                    table.AddCell(cell);
                }
            }
        }
        #endregion

        #region Excel Zone

        /// <summary>
        /// Builds one workbook: the layout summary sheet first and, when includeCoverage is set,
        /// the fire and then gas coverage sheets. The bytes are written to disk in a single call at
        /// the end, so a failure while building leaves no partial file.
        /// </summary>
        internal static void ExportZoneLayoutExcel(string path, bool includeCoverage)
        {
            try
            {
                // The workbook title reflects whether coverage sheets will be included.
                var excelPackage = CreateWorkbook(true, includeCoverage? "Zone Layout & Coverage" : "Zone Layout");

                ZoneLayout(excelPackage);
                if (includeCoverage)
                {
                    FireZoneCoverageData(excelPackage);
                    GasZoneCoverageData(excelPackage);
                }

                // GetAsByteArray serialises the whole package. File.WriteAllBytes then creates the
                // file or overwrites an existing one.
                File.WriteAllBytes(path, excelPackage.GetAsByteArray());

                ShowFileSaveConfirmation(path);
            }
            catch (Exception e)
            {
                HandleFileSavingException(e);
            }
        }
        /// <summary>
        /// fireZones is a three-way switch: true exports fire coverage only, false exports gas
        /// coverage only, and null exports both. The workbook title follows the same choice.
        /// </summary>
        internal static void ExportZoneCoverageExcel(string path, bool? fireZones)
        {
            try
            {
                string mode = "Zone Coverage";
                if(fireZones == true)
                    mode = "Fire Zone Coverage";
                if(fireZones == false)
                    mode = "Gas Zone Coverage";

                var excelPackage = CreateWorkbook(true, mode);

                // Each coverage writer returns without adding sheets when its project has no
                // zones, so the null case can still produce fewer sheets than two.
                if(fireZones==true)
                    FireZoneCoverageData(excelPackage);
                else if (fireZones == false)
                    GasZoneCoverageData(excelPackage);
                else
                {
                    FireZoneCoverageData(excelPackage);
                    GasZoneCoverageData(excelPackage);
                }

                File.WriteAllBytes(path, excelPackage.GetAsByteArray());

                ShowFileSaveConfirmation(path);
            }
            catch (Exception e)
            {
                HandleFileSavingException(e);
            }
        }

        /// <summary>
        /// Stacks one bordered block per zone down columns B and C of a "Layout Summary" sheet.
        /// Every Set* helper writes at the shared row and then advances it, so the blocks follow
        /// one another.
        /// </summary>
        internal static void ZoneLayout(ExcelPackage p)
        {
            var ws = CreateWorksheet(p, "Layout Summary");
            // A solid white fill over all cells hides the default grid, so only the drawn block
            // borders show.
            ws.Cells.Style.Fill.PatternType = ExcelFillStyle.Solid;
            ws.Cells.Style.Fill.BackgroundColor.SetColor(Color.White);

            // OfficeOpenXml rows and columns are 1-based. Starting at 2 leaves an empty first row
            // and column as a margin.
            var row = 2;
            var col = 2;
            var lineCol = 3;

            int chartRow;
            foreach (var z in Project.Current.Zones)
            {

                // chartRow keeps the block's first row so that the border can be drawn around the
                // whole block once it is complete.
                chartRow = row;
                SetHeader(ws, "Zone: " + z.Name, ref row, col);

                // Any zone type other than Fire or Gas is reported as both kinds of mapping.
                string zoneType = "Fire and Gas Mapping";
                if (z.Type == ZoneType.Fire)
                    zoneType = "Fire Mapping";
                else if (z.Type == ZoneType.Gas)
                    zoneType = "Gas Mapping";
                string riskGradeName = z.RiskGrade.Name;


                SetSubHeader(ws, "Information", ref row, col);
                SetRowInfo(ws, "Type : ", zoneType, ref row, col);
                SetRowInfo(ws, "Risk Grade : ", riskGradeName, ref row, col);

                SetSubHeader(ws, "Placement and Size", ref row, col);
                SetRowInfo(ws, "Point 1 : ", z.Point1.DisplayStringWithUnits, ref row, col);
                SetRowInfo(ws, "Point 2 : ", z.Point2.DisplayStringWithUnits, ref row, col);
                // This is the numeric overload: the volume is formatted with StringFormat(2) and
                // the literal unit suffix is appended.
                SetRowInfo(ws, "Volume : ", z.Volume, " [ m³ ]", ref row, col);
                SetRowInfo(ws, "External Volume : ", z.ExternalVolume, " [ m³ ]", ref row, col);

                if (z.Subzones.Count > 0)
                {
                    SetSubHeader(ws, "Sub-Zones", ref row, col);
                    foreach (var subZone in z.Subzones)
                    {
                        SetRowInfo(ws, "Name : ", subZone.Name, ref row, col);
                        // SetRowInfo has already advanced row, so row - 1 is the line just
                        // written. Both its label and its value are made bold to mark the start of
                        // each subzone.
                        ws.Cells[row - 1, col, row - 1, col + 1].Style.Font.Bold = true;
                        SetRowInfo(ws, "Risk Grade : ", subZone.RiskGrade.Name, ref row, col);
                        SetRowInfo(ws, "Point 1 : ", subZone.Point1.DisplayStringWithUnits, ref row, col);
                        SetRowInfo(ws, "Point 2 : ", subZone.Point2.DisplayStringWithUnits, ref row, col);
                        SetRowInfo(ws, "Volume : ", subZone.Volume, " [ m³ ]", ref row, col);
                    }
                }

                // The section is added only when at least one null-zone is enabled. Disabled
                // null-zones are left out of the listing as well.
                if (z.Nullzones.Count(nz => nz.Enabled) > 0)
                {
                    SetSubHeader(ws, "Null-Zones", ref row, col);
                    foreach (var nz in z.Nullzones)
                    {
                        if (nz.Enabled)
                        {
                            SetRowInfo(ws, "Name : ", nz.Name, ref row, col);
                            ws.Cells[row - 1, col, row - 1, col + 1].Style.Font.Bold = true;
                            SetRowInfo(ws, "Point 1 : ", nz.Point1.DisplayStringWithUnits, ref row, col);
                            SetRowInfo(ws, "Point 2 : ", nz.Point2.DisplayStringWithUnits, ref row, col);
                            SetRowInfo(ws, "Volume : ", nz.Volume, " [ m³ ]", ref row, col);
                        }
                    }
                }

                SetSubHeader(ws, "Discretization", ref row, col);
                // The LengthUnit overload appends the bracketed unit name for meters after the
                // formatted resolution.
                SetRowInfo(ws, "Resolution : ", z.Resolution, LengthUnit.meters, ref row, col);
                SetRowInfo(ws, "# Points : ", z.numPoints, ref row, col);

                // row is stepped back to the block's last written line before the border is drawn.
                // It then moves forward by two, leaving one blank row. For example, a zone with no
                // subzones or null-zones fills rows 2 to 13, gets a border over B2:C13, and the
                // next zone starts at row 15.
                row--;
                ws.Cells[chartRow, col, row, lineCol].Style.Border.BorderAround(ExcelBorderStyle.Thin, System.Drawing.Color.FromArgb(BorderColor.ToArgb()));
                row += 2;
            }

            // Column widths are auto-fitted but clamped between a minimum and a maximum, so long
            // values wrap rather than making the sheet very wide.
            ws.Column(col).AutoFit(20, 30);
            ws.Column(lineCol).AutoFit(45, 60);
        }

        /// <summary>
        /// Writes nothing when the project has no fire zones. Otherwise it builds one DataTable per
        /// zone and places them all on one sheet with a "0.0%" number format.
        /// </summary>
        internal static void FireZoneCoverageData(ExcelPackage p)
        {
            if(Project.Current.FireProject.FireZones.Count > 0)
            {
                var tables = new List<DataTable>();
                foreach (var z in Project.Current.FireProject.FireZones)
                    tables.Add(GetCoverageData(z));
                CreateMultiDataWorksheet(p, "Flame Coverage by Risk Grade", tables, "0.0%");

                bool hasLicenses = Detect3DAppSetup.Singleton.AppMode == AppMode.Viewing && Project.Current.Zones.Any(z => z.License != null);
                // The same licence rule as in the PDF export decides whether the per-subzone sheet
                // is added.
                if (!(Detect3DAppSetup.Singleton.AppMode == AppMode.ZoneLicensing || hasLicenses))
                {
                    var tables2 = new List<DataTable>();
                    foreach (var z in Project.Current.FireProject.FireZones)
                        tables2.Add(GetSubzoneCoverageData(z));
                    CreateMultiDataWorksheet(p, "Flame Coverage by Subzone", tables2, "0.0%");
                }
            }
        }
        /// <summary>
        /// This mirrors the fire version for gas zones, with the same empty check and the same
        /// licence rule for the subzone sheet.
        /// </summary>
        internal static void GasZoneCoverageData(ExcelPackage p)
        {
            if (Project.Current.GasProject.GasZones.Count > 0)
            {
                var tables = new List<DataTable>();
                foreach (var z in Project.Current.GasProject.GasZones)
                    tables.Add(GetCoverageData(z));
                CreateMultiDataWorksheet(p, "Gas Coverage by Risk Grade", tables, "0.0%");

                bool hasLicenses = Detect3DAppSetup.Singleton.AppMode == AppMode.Viewing && Project.Current.Zones.Any(z => z.License != null);
                if (!(Detect3DAppSetup.Singleton.AppMode == AppMode.ZoneLicensing || hasLicenses))
                {
                    var tables2 = new List<DataTable>();
                    foreach (var z in Project.Current.GasProject.GasZones)
                        tables2.Add(GetSubzoneCoverageData(z));
                    CreateMultiDataWorksheet(p, "Gas Coverage by Subzone", tables2, "0.0%");
                }
            }
        }

        /// <summary>
        /// Builds a five-column table for one zone: a totals row followed by one row per visible
        /// risk grade that has coverage, in the project's grade order.
        /// </summary>
        private static DataTable GetCoverageData(CommonZone z)
        {
            var table = new DataTable();
            table.Columns.Add(z.IsFireZone ? "Fire Zone" : "Gas Zone", typeof(string));
            table.Columns.Add("Zero (0ooN)", typeof(double));
            table.Columns.Add("1 or more (≥ 1ooN)", typeof(double));
            table.Columns.Add("2 or more (≥ 2ooN)", typeof(double));
            table.Columns.Add("3 or more (≥ 3ooN)", typeof(double));

            // Coverage is stored as a percentage and multiplied by 0.01 into a fraction for the
            // "0.0%" cell format. For example, 87.5 becomes 0.875, which displays as 87.5%. Only
            // indices 0 to 3 are read.
            table.Rows.Add(new object[]
            {
                z.Name,
                0.01 * z.Coverage[0],
                0.01 * z.Coverage[1],
                0.01 * z.Coverage[2],
                0.01 * z.Coverage[3]
            });

            CoverageResults gradedCoverage;
            foreach (var rg in Project.Current.RiskGrades)
            {
                // The skipping matches AddZoneStats, so the PDF and Excel reports list the same
                // grades.
                if (rg.IsHidden)
                    continue;
                if (!z.RiskGradeCoverage.Any(g => g.AssociatedRiskGrade == rg))
                    continue;

                gradedCoverage = z.RiskGradeCoverage.First(g => g.AssociatedRiskGrade == rg);

                table.Rows.Add(new object[]
                {
                    "  - " + gradedCoverage.AssociatedRiskGrade.Name,
                    0.01 * gradedCoverage[0],
                    0.01 * gradedCoverage[1],
                    0.01 * gradedCoverage[2],
                    0.01 * gradedCoverage[3]
                });
            }

            return table;
        }

        /// <summary>
        /// Builds the same five columns as GetCoverageData, but the rows under the totals list
        /// subzones in BaseZone order.
        /// </summary>
        private static DataTable GetSubzoneCoverageData(CommonZone z)
        {
            var table = new DataTable();
            table.Columns.Add(z.IsFireZone ? "Fire Zone" : "Gas Zone", typeof(string));
            table.Columns.Add("Zero (0ooN)", typeof(double));
            table.Columns.Add("1 or more (≥ 1ooN)", typeof(double));
            table.Columns.Add("2 or more (≥ 2ooN)", typeof(double));
            table.Columns.Add("3 or more (≥ 3ooN)", typeof(double));

            table.Rows.Add(new object[]
            {
                z.Name,
                0.01 * z.Coverage[0],
                0.01 * z.Coverage[1],
                0.01 * z.Coverage[2],
                0.01 * z.Coverage[3]
            });

            for (int i = 0; i < z.BaseZone.Subzones.Count; i++)
            {
                var subzone = z.BaseZone.Subzones[i];


                // A fire zone reads each subzone's fire mapping coverage and a gas zone reads its
                // gas mapping coverage. The values are again scaled by 0.01 into fractions.
                if (z.IsFireZone)
                {
                    table.Rows.Add(new object[]
                    {
                        "  - " + subzone.FireMappingCoverage.Name,
                        0.01 * subzone.FireMappingCoverage[0],
                        0.01 * subzone.FireMappingCoverage[1],
                        0.01 * subzone.FireMappingCoverage[2],
                        0.01 * subzone.FireMappingCoverage[3]
                    });
                }
                else
                {
                    table.Rows.Add(new object[]
                    {
                        "  - " + subzone.GasMappingCoverage.Name,
                        0.01 * subzone.GasMappingCoverage[0],
                        0.01 * subzone.GasMappingCoverage[1],
                        0.01 * subzone.GasMappingCoverage[2],
                        0.01 * subzone.GasMappingCoverage[3]
                    });
                }
            }

            return table;
        }
        #endregion

        #region PDF Detector

        /// <summary>
        /// Adds the project header and then one boxed table per enabled flame detector.
        /// ProjectHeaderTable's default margin of 80 matches the width used by
        /// CreateDetectorLayoutTable, so all tables align.
        /// </summary>
        internal static void ExportFlameDetectorLayout(string path)
        {
            try
            {
                var document = CreateDocument(path);
                if (document == null)
                    return;
                document.Open();

                document.Add(ProjectHeaderTable("Flame Detector Layout"));

                foreach (var d in Project.Current.FireProject.FlameDetectors.Where(d => d.Enabled))
                {
                    document.Add(FlameDetectorTable(d));
                }

                document.Close();

                ShowFileSaveConfirmation(path);
            }
            catch (Exception e)
            {
                HandleFileSavingException(e);
            }
        }

        /// <summary>
        /// Enabled gas detectors are added grouped by kind: point, then open-path, then acoustic,
        /// each group in list order.
        /// </summary>
        internal static void ExportGasDetectorLayout(string path)
        {
            try
            {
                var document = CreateDocument(path);
                if (document == null)
                    return;
                document.Open();

                document.Add(ProjectHeaderTable("Gas Detector Layout"));

                foreach (var d in Project.Current.GasProject.PointGasDetectors.Where(d => d.Enabled))
                {
                    document.Add(PointGasDetectorTable(d));
                }
                foreach (var d in Project.Current.GasProject.LineGasDetectors.Where(d => d.Enabled))
                {
                    document.Add(LineGasDetectorTable(d));
                }
                foreach (var d in Project.Current.GasProject.AcousticDetectors.Where(d => d.Enabled))
                {
                    document.Add(AcousticLeakDetectorTable(d));
                }

                document.Close();

                ShowFileSaveConfirmation(path);
            }
            catch (Exception e)
            {
                HandleFileSavingException(e);
            }
        }

        /// <summary>
        /// Converts a gas detector to a PdfPTable for detector layout PDF export.
        /// </summary>
        /// <param name="detector">The detector to be converted.</param>
        /// <returns>Gas detector PdfPTable.</returns>
        internal static PdfPTable PointGasDetectorTable(PointGasDetector detector)
        {
            // Each detector table is a two-column box. AddTitle opens it, and the last AddRowInfo
            // call, with lastInTable set, closes its bottom edge.
            var detectorTable = CreateDetectorLayoutTable();
            AddTitle(detectorTable, "Point Gas Detector: " + detector.Name);
            // The Installation section appears only when Notes is not the empty string.
            if (detector.Notes != "")
            {
                AddSubTitle(detectorTable, "Installation");
                AddRowInfo(detectorTable, "Comments :  ",  detector.Notes);
            }
            
            AddSubTitle(detectorTable, "Location");
            AddRowInfo(detectorTable, "X : ", detector.Origin.DisplayX, detector.Origin.Unit);
            AddRowInfo(detectorTable, "Y : ", detector.Origin.DisplayY, detector.Origin.Unit);
            // The final row passes lastInTable, which adds the bottom border and padding that
            // close the box.
            AddRowInfo(detectorTable, "Z : ", detector.Origin.DisplayZ, detector.Origin.Unit, true);

            // SpacingAfter keeps a gap before the next detector's table.
            detectorTable.SpacingAfter = TableSpacingAfter;

            return detectorTable;
        }

        /// <summary>
        /// Converts a acoustic leak detector to a PdfPTable for detector layout PDF export.
        /// </summary>
        /// <param name="detector">The detector to be converted.</param>
        /// <returns>Gas detector PdfPTable.</returns>
        internal static PdfPTable AcousticLeakDetectorTable(AcousticLeakDetector detector)
        {
            var detectorTable = CreateDetectorLayoutTable();
            AddTitle(detectorTable, "Acoustic Leak Detector: " + detector.Name);
            if (detector.Notes != "")
            {
                AddSubTitle(detectorTable, "Installation");
                AddRowInfo(detectorTable, "Comments :  ", detector.Notes.ToString());
            }

            AddSubTitle(detectorTable, "Location");
            AddRowInfo(detectorTable, "X : ", detector.Origin.DisplayX, detector.Origin.Unit);
            AddRowInfo(detectorTable, "Y : ", detector.Origin.DisplayY, detector.Origin.Unit);
            AddRowInfo(detectorTable, "Z : ", detector.Origin.DisplayZ, detector.Origin.Unit, true);
            AddSubTitle(detectorTable, "Orientation");
            // Angles are rounded before formatting. Math.Round uses banker's rounding by default,
            // so 44.5 becomes 44 and 45.5 becomes 46.
            AddRowInfo(detectorTable, "Azimuth : ", Math.Round(detector.DisplayAzimuthInDegrees), "°");
            AddRowInfo(detectorTable, "Elevation : ", Math.Round(detector.DisplayElevationInDegrees), "°", true);

            detectorTable.SpacingAfter = TableSpacingAfter;

            return detectorTable;
        }

        /// <summary>
        /// Converts a gas detector to a PdfPTable for detector layout PDF export.
        /// </summary>
        /// <param name="detector">The detector to be converted.</param>
        /// <returns>Gas detector PdfPTable.</returns>
        internal static PdfPTable LineGasDetectorTable(LineGasDetector detector)
        {
            var detectorTable = CreateDetectorLayoutTable();
            // Open-path detectors have two endpoints, so there are two location sections, and only
            // the second one's last row closes the box.
            AddTitle(detectorTable, "Open-Path Gas Detector: " + detector.Name);
            if (detector.Notes != "")
            {
                AddSubTitle(detectorTable, "Installation");
                AddRowInfo(detectorTable, "Comments :  ", detector.Notes);
            }
            
            AddSubTitle(detectorTable, "Setup");
            AddRowInfo(detectorTable, "High Alarm Setting : ", detector.HighAlarm.ToString());
            AddRowInfo(detectorTable, "Low Alarm Setting : ", detector.LowAlarm.ToString());
            AddSubTitle(detectorTable, "Location 1");
            AddRowInfo(detectorTable, "X : ", detector.Point1.DisplayX, detector.Point1.Unit);
            AddRowInfo(detectorTable, "Y : ", detector.Point1.DisplayY, detector.Point1.Unit);
            AddRowInfo(detectorTable, "Z : ", detector.Point1.DisplayZ, detector.Point1.Unit);
            AddSubTitle(detectorTable, "Location 2");
            AddRowInfo(detectorTable, "X : ", detector.Point2.DisplayX, detector.Point2.Unit);
            AddRowInfo(detectorTable, "Y : ", detector.Point2.DisplayY, detector.Point2.Unit);
            AddRowInfo(detectorTable, "Z : ", detector.Point2.DisplayZ, detector.Point2.Unit, true);

            detectorTable.SpacingAfter = TableSpacingAfter;

            return detectorTable;
        }

        /// <summary>
        /// Converts a flame detector to a PdfPTable for detector layout PDF export.
        /// </summary>
        /// <param name="detector">The detector to be converted.</param>
        /// <returns>Flame detector PdfPTable.</returns>
        internal static PdfPTable FlameDetectorTable(FlameDetector detector)
        {
            var detectorTable = CreateDetectorLayoutTable();
            AddTitle(detectorTable, "Flame Detector: " + detector.Name);
            // The layout is the same as the gas tables, with a Model section added from the
            // detector's model record and declination in place of elevation.
            if (detector.Notes != "")
            {
                AddSubTitle(detectorTable, "Installation");
                AddRowInfo(detectorTable, "Comments :  ", detector.Notes.ToString());
            }
            AddSubTitle(detectorTable, "Model");
            AddRowInfo(detectorTable, "Manufacturer : ", detector.Model.Manufacturer);
            AddRowInfo(detectorTable, "Model : ", detector.Model.Model);
            AddRowInfo(detectorTable, "Description : ", detector.Model.Description);
            AddSubTitle(detectorTable, "Location");
            AddRowInfo(detectorTable, "X : ", detector.Origin.DisplayX, detector.Origin.Unit);
            AddRowInfo(detectorTable, "Y : ", detector.Origin.DisplayY, detector.Origin.Unit);
            AddRowInfo(detectorTable, "Z : ", detector.Origin.DisplayZ, detector.Origin.Unit);
            AddSubTitle(detectorTable, "Orientation");
            AddRowInfo(detectorTable, "Azimuth : ", Math.Round(detector.DisplayAzimuthInDegrees), "°");
            AddRowInfo(detectorTable, "Declination : ", Math.Round(detector.DisplayDeclinationInDegrees), "°", true);

            detectorTable.SpacingAfter = TableSpacingAfter;

            return detectorTable;
        }

        /// <summary>
        /// Gets a table template to be used to create PdfPTables of detector layouts of the project for PDF export.
        /// </summary>
        /// <returns>Detector layout table.</returns>
        internal static PdfPTable CreateDetectorLayoutTable()
        {
            // The two columns use widths of 1:3, so labels take a quarter of the table and values
            // three quarters.
            PdfPTable table = new PdfPTable(2);
            table.SetWidths(new float[] { 1, 3 });
            table.KeepTogether = true;
            // The width is the page width less 80, which matches ProjectHeaderTable's default
            // margin.
            table.TotalWidth = pageSize.Width - 80f;
            return table;
        }

        /// <summary>
        /// Converts the project tab to a PdfPTable for layout PDF export.
        /// </summary>
        /// <param name="title">The type of PdfPTable. For example, is it a zone table used for surveys, or a detector table for layout export.</param>
        /// <param name="margin">The margin used in the PDF document.</param>
        /// <returns>Detector layout table.</returns>
        private static PdfPTable ProjectHeaderTable(string title, float margin = 80)
        {
            // Uses the same two-column shape as the detector tables so that the header box lines
            // up with them.
            PdfPTable table = new PdfPTable(2);
            table.SetWidths(new float[] { 1, 3 });
            table.KeepTogether = true;
            table.TotalWidth = pageSize.Width - margin;
            // Extra bottom padding of 5 separates the report title from the first info row, where
            // detector titles use 0.
            AddTitle(table, title, 5, 5);
            // Each optional project field is added only when it is not the empty string. The box
            // therefore has between two and eight rows, and always ends with the date and time
            // rows.
            if (Project.Current.ProjectTitle != "")
                AddRowInfo(table, "Project : ", Project.Current.ProjectTitle);
            if (Project.Current.Notes != "")
                AddRowInfo(table, "Notes : ", Project.Current.Notes);
            if (Project.Current.ProjectLead != "")
                AddRowInfo(table, "Team Lead : ", Project.Current.ProjectLead);
            if (Project.Current.ProjectTeam != "")
                AddRowInfo(table, "Project Team : ", Project.Current.ProjectTeam);
            if (Project.Current.Company != "")
                AddRowInfo(table, "Company : ", Project.Current.Company);
            if (Project.Current.ContactInfo != "")
                AddRowInfo(table, "Contact Info : ", Project.Current.ContactInfo);
            // One timestamp supplies both rows so that the date and the time agree.
            var today = DateTime.Now;
            AddRowInfo(table, "Date Stamp : ", today.ToString("D"));
            AddRowInfo(table, "Time Stamp : ", today.ToString("t"), true);

            table.SpacingAfter = TableSpacingAfter;
            return table;
        }

        /// <summary>
        /// Adds a title to a PdfPTable.
        /// </summary>
        /// <param name="table">The PdfPTable.</param>
        /// <param name="str">Title string.</param>
        private static void AddTitle(PdfPTable table, string str, float paddingTop = 5f, float paddingBottom = 0f)
        {
            // Colspan 2 makes the title span both columns. Left, right and top borders open the
            // box that AddSubTitle and AddRowInfo continue.
            var cell = new PdfPCell(new Phrase(str, TableTitleFont))
            {
                Colspan = 2,
                Border = PdfPCell.LEFT_BORDER + PdfPCell.RIGHT_BORDER + PdfPCell.TOP_BORDER,
                BorderColor = BorderColor,
                HorizontalAlignment = 1, //center titles horizontally
                PaddingTop = paddingTop,
                PaddingBottom = paddingBottom,
            };
            table.AddCell(cell);
        }

        /// <summary>
        /// Adds a sub-title to a PdfPTable.
        /// </summary>
        /// <param name="table">The PdfPTable.</param>
        /// <param name="str">Sub-title string.</param>
        private static void AddSubTitle(PdfPTable table, string str)
        {
            // The sub-title continues the box sides and draws a bottom line that underlines the
            // section name across both columns.
            var cell = new PdfPCell(new Phrase(str, TableSubTitleFont))
            {
                Colspan = 2,
                Border = PdfPCell.LEFT_BORDER + PdfPCell.RIGHT_BORDER + PdfPCell.BOTTOM_BORDER,
                PaddingTop = 5f,
                BorderColor = BorderColor
            };
            table.AddCell(cell);
        }

        /// <summary>
        /// Adds a row to a PdfPTable.
        /// </summary>
        /// <param name="table">The PdfPTable.</param>
        /// <param name="str1">String/ text in the first column of the row (Title of the type of data).</param>
        /// <param name="str2">String/ text in the second column of the row (Value of the data).</param>
        /// <param name="lastInTable">Is this row at the end of the PdfPTable? This affects the type of border in the PdfPTable.</param>
        private static void AddRowInfo(PdfPTable table, string str1, string str2, bool lastInTable = false)
        {
            // The label cell draws only the left side of the box, and the value cell below draws
            // only the right side. Together they make the box walls for each row.
            var cell = new PdfPCell(new Phrase(str1, TableTextFont))
            {
                HorizontalAlignment = 2, //right align text
                BorderColor = BorderColor
            };
            // On the last row both cells also gain a bottom border and 5 of bottom padding, which
            // closes the box.
            if (lastInTable)
            {
                cell.PaddingBottom = 5f;
                cell.Border = PdfPCell.LEFT_BORDER + PdfPCell.BOTTOM_BORDER;
            }
            else
                cell.Border = PdfPCell.LEFT_BORDER;
            table.AddCell(cell); 
            // PaddingLeft of 20 separates the left-aligned value from the right-aligned label.
            cell = new PdfPCell(new Phrase(str2, TableTextFont))
            {
                HorizontalAlignment = 0, //Align left
                BorderColor = BorderColor,
                PaddingLeft = 20f
            };
            if (lastInTable)
            {
                cell.PaddingBottom = 5f;
                cell.Border = PdfPCell.RIGHT_BORDER + PdfPCell.BOTTOM_BORDER;
            }
            else
                cell.Border = PdfPCell.RIGHT_BORDER;
            table.AddCell(cell);
        }

        /// <summary>
        /// Adds a row to a PdfPTable.
        /// </summary>
        /// <param name="table">The PdfPTable.</param>
        /// <param name="str1">Title of the type of the row's numeric value.</param>
        /// <param name="num">The row's numeric value (will be trucated to have two decimal places)</param>
        /// <param name="unitString">The string describing the units of the numeric value. This is appended next to the value.</param>
        /// <param name="lastInTable">Is this row at the end of the PdfPTable? This affects the type of border in the PdfPTable</param>
        private static void AddRowInfo(PdfPTable table, string str1, double num, string unitString = "", bool lastInTable = false)
        {
            // The number is formatted with StringFormat(2) and the unit text is appended as given,
            // so callers include any leading space, as in "°" or " [ ... ]".
            var str2 = num.StringFormat(2) + unitString;
            AddRowInfo(table, str1, str2, lastInTable);
        }

        /// <summary>
        /// Adds a row to a PdfPTable.
        /// </summary>
        /// <param name="table">The PdfPTable.</param>
        /// <param name="str1">Title of the type of the row's numeric value.</param>
        /// <param name="num">The row's numeric value (will be trucated to have two decimal places)</param>
        /// <param name="unit">The units of the numeric value.</param>
        /// <param name="lastInTable">Is this row at the end of the PdfPTable? This affects the type of border in the PdfPTable</param>
        private static void AddRowInfo(PdfPTable table, string str1, double num, LengthUnit unit, bool lastInTable = false)
        {
            // Builds a bracketed unit suffix from the Units.UnitTypes name for the unit and then
            // uses the numeric overload.
            AddRowInfo(table, str1, num, " [ " + Units.UnitTypes[unit] + " ]", lastInTable);
        }
        #endregion

        #region Excel Detector

        /// <summary>
        /// Exports the detector layout to an excel file (defined by path).
        /// Will export all detector layouts for the current project.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <param name="project">The project (must be fire and gas projects).</param>
        /// <param name="flameDetectorLayout">Indicates whether or not to export the flame detector layout. Otherwise the gas detector layout is exported.</param>
        internal static void ExportDetectorLayoutExcel(string path, bool flameDetectorLayout, Project project = null)
        {
            // A null project falls back to Project.Current. Only the gas branch passes the project
            // on; the flame helpers read Project.Current themselves.
            if (project == null)
                project = Project.Current;

            try
            {
                ExcelPackage excelPackage;
                // Each branch builds a summary sheet and then data sheets for enabled and disabled
                // detectors.
                if (flameDetectorLayout)
                {
                    excelPackage = CreateWorkbook(true, "Flame Detector Layout");
                    FlameDetectorLayout(excelPackage);
                    FlameDetectorLayoutData(excelPackage);
                }
                else
                {
                    excelPackage = CreateWorkbook(true, "Gas Detector Layout");
                    GasDetectorLayout(excelPackage, project);
                    GasDetectorLayoutData(excelPackage, project);
                }

                // The workbook is serialised and written in one call, so nothing reaches disk if
                // building failed.
                File.WriteAllBytes(path, excelPackage.GetAsByteArray());

                ShowFileSaveConfirmation(path);
            }
            catch (Exception e)
            {
                HandleFileSavingException(e);
            }
        }

        /// <summary>
        /// Adds the flame detector data to the Excel file.
        /// </summary>
        /// <param name="excelPackage"></param>
        internal static void FlameDetectorLayoutData(ExcelPackage excelPackage)
        {
            // Enabled and disabled detectors go to separate sheets. Each sheet is created only
            // when its list is non-empty.
            AddFlameDetectorDataToNewWorksheet(excelPackage, "Layout Data", Project.Current.FireProject.FlameDetectors.Where(d => d.Enabled).ToList());

            AddFlameDetectorDataToNewWorksheet(excelPackage, "Disabled Detectors", Project.Current.FireProject.FlameDetectors.Where(d => !d.Enabled).ToList());
        }

        /// <summary>
        /// Adds flame detector data to a new worksheet of a given type.
        /// </summary>
        /// <param name="excelPackage">The excel package.</param>
        /// <param name="sheetName">The name of the worksheet.</param>
        /// <param name="detectors">The list of detectors to have their data added.</param>
        private static void AddFlameDetectorDataToNewWorksheet(ExcelPackage excelPackage, string sheetName, List<FlameDetector> detectors)
        {
            // An empty list returns before any sheet is created, so there is no empty sheet.
            if (detectors.Count == 0)
                return;
            var table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Comments", typeof(string));
            table.Columns.Add("Group", typeof(string));
            table.Columns.Add("Manufacturer", typeof(string));
            table.Columns.Add("Model", typeof(string));
            table.Columns.Add("Description", typeof(string));
            // The coordinate headers name the project's default length unit. The values use the
            // DisplayXInDefaultUnit family, so header and values use the same unit.
            table.Columns.Add("X, " + Units.UnitTypes[Project.Current.ProjectSettings.DefaultLengthUnit], typeof(double));
            table.Columns.Add("Y, " + Units.UnitTypes[Project.Current.ProjectSettings.DefaultLengthUnit], typeof(double));
            table.Columns.Add("Z, " + Units.UnitTypes[Project.Current.ProjectSettings.DefaultLengthUnit], typeof(double));
            table.Columns.Add("Azimuth, deg", typeof(double));
            table.Columns.Add("Declination, deg", typeof(double));

            foreach (var d in detectors)
            {
                table.Rows.Add(new object[]
                {
                    d.Name,
                    d.Notes,
                    d.Group != null? d.Group.Name : "",
                    d.Model.Manufacturer,
                    d.Model.Model,
                    d.Model.Description,
                    d.Origin.DisplayXInDefaultUnit.StringFormat(2),
                    d.Origin.DisplayYInDefaultUnit.StringFormat(2),
                    d.Origin.DisplayZInDefaultUnit.StringFormat(2),
                    d.DisplayAzimuthInDegrees.StringFormat(2),
                    d.DisplayDeclinationInDegrees.StringFormat(2),
                });
            }

            // CreateDataWorksheet from the base class turns the table into a sheet named
            // sheetName.
            Export.CreateDataWorksheet(excelPackage, sheetName, table);
        }

        /// <summary>
        /// Fills the cells of the given excel package with flame detector data.
        /// </summary>
        /// <param name="p">The excel package.</param>
        internal static void FlameDetectorLayout(ExcelPackage p)
        {
            // Same block layout as ZoneLayout: one bordered block per enabled flame detector,
            // stacked down columns B and C with a blank row between blocks.
            var ws = CreateWorksheet(p, "Layout Summary");
            ws.Cells.Style.Fill.PatternType = ExcelFillStyle.Solid;
            ws.Cells.Style.Fill.BackgroundColor.SetColor(Color.White);

            var row = 2;
            var col = 2;
            var lineCol = 3;

            int chartRow;
            foreach (var d in Project.Current.FireProject.FlameDetectors.Where(d => d.Enabled))
            {
                chartRow = row;
                SetHeader(ws, "Flame Detector: " + d.Name, ref row, col);

                // The Installation section is shown only for non-empty notes, and the Group
                // section only when a group is set, so blocks can differ in height.
                if (d.Notes != "")
                {
                    SetSubHeader(ws, "Installation", ref row, col);
                    SetRowInfo(ws, "Notes : ", d.Notes, ref row, col);
                }

                SetSubHeader(ws, "Model", ref row, col);
                SetRowInfo(ws, "Manufacturer : ", d.Model.Manufacturer, ref row, col);
                SetRowInfo(ws, "Model : ", d.Model.Model, ref row, col);
                SetRowInfo(ws, "Description : ", d.Model.Description, ref row, col);

                if (d.Group != null)
                {
                    SetSubHeader(ws, "Group", ref row, col);
                    SetRowInfo(ws, "Group : ", d.Group.Name, ref row, col);
                }

                SetSubHeader(ws, "Location", ref row, col);
                SetRowInfo(ws, "X : ", d.Origin.DisplayX, d.Origin.Unit, ref row, col);
                SetRowInfo(ws, "Y : ", d.Origin.DisplayY, d.Origin.Unit, ref row, col);
                SetRowInfo(ws, "Z : ", d.Origin.DisplayZ, d.Origin.Unit, ref row, col);

                SetSubHeader(ws, "Orientation", ref row, col);
                // Angles are rounded with banker's rounding before formatting, as in the PDF
                // tables.
                SetRowInfo(ws, "Azimuth : ", Math.Round(d.DisplayAzimuthInDegrees), "°", ref row, col);
                SetRowInfo(ws, "Declination : ", Math.Round(d.DisplayDeclinationInDegrees), "°", ref row, col);

                // Steps back to the last written row, borders the block, then leaves one blank row
                // before the next detector.
                row--;
                ws.Cells[chartRow, col, row, lineCol].Style.Border.BorderAround(ExcelBorderStyle.Thin, System.Drawing.Color.FromArgb(BorderColor.ToArgb()));
                row += 2;
            }

            ws.Column(col).AutoFit(20, 30);
            ws.Column(lineCol).AutoFit(45, 60);
        }

        /// <summary>
        /// Adds gas detector data to the Excel file.
        /// </summary>
        /// <param name="excelPackage"></param>
        internal static void GasDetectorLayoutData(ExcelPackage excelPackage, Project project)
        {
            // Three kinds, each split into enabled and disabled, give up to six sheets. Kinds with
            // no detectors in a state produce no sheet.
            AddPointGasDetectorsToNewWorksheet(excelPackage, "Point Layout Data", project.GasProject.PointGasDetectors.Where(d => d.Enabled).ToList());
            AddLineGasDetectorsToNewWorksheet(excelPackage, "Open-Path Layout Data", project.GasProject.LineGasDetectors.Where(d => d.Enabled).ToList());
            AddAcousticLeakDetectorsToNewWorksheet(excelPackage, "Acoustic Layout Data", project.GasProject.AcousticDetectors.Where(d => d.Enabled).ToList());

            AddPointGasDetectorsToNewWorksheet(excelPackage, "Disabled Point", project.GasProject.PointGasDetectors.Where(d => !d.Enabled).ToList());
            AddLineGasDetectorsToNewWorksheet(excelPackage, "Disabled Open-Path", project.GasProject.LineGasDetectors.Where(d => !d.Enabled).ToList());
            AddAcousticLeakDetectorsToNewWorksheet(excelPackage, "Disabled Acoustic", project.GasProject.AcousticDetectors.Where(d => !d.Enabled).ToList());
        }

        /// <summary>
        /// Adds gas detector data to a new worksheet of a given type.
        /// </summary>
        /// <param name="excelPackage">The excel package.</param>
        /// <param name="sheetName">The name of the worksheet.</param>
        /// <param name="detectors">The list of detectors to have their data added.</param>
        private static void AddPointGasDetectorsToNewWorksheet(ExcelPackage excelPackage, string sheetName, List<PointGasDetector> detectors)
        {
            // A null or empty list writes no sheet.
            if (detectors == null || detectors.Count == 0)
                return;
            var table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Comments", typeof(string));
            table.Columns.Add("Group", typeof(string));
            table.Columns.Add("Type", typeof(string));
            table.Columns.Add("High Alarm Setting", typeof(string));
            table.Columns.Add("Low Alarm Setting", typeof(string));
            table.Columns.Add("X, " + Units.UnitTypes[Project.Current.ProjectSettings.DefaultLengthUnit], typeof(double));
            table.Columns.Add("Y, " + Units.UnitTypes[Project.Current.ProjectSettings.DefaultLengthUnit], typeof(double));
            table.Columns.Add("Z, " + Units.UnitTypes[Project.Current.ProjectSettings.DefaultLengthUnit], typeof(double));

            foreach (var d in detectors)
            {
                table.Rows.Add(new object[]
                {
                    d.Name,
                    d.Notes,
                    d.Group != null? d.Group.Name : "",
                     d.GasDetectorType == GasType.Combustible? "Combustible" : "Toxic",
                     d.HighAlarm.Value.ToString() + (d.GasDetectorType == GasType.Combustible? " %LEL" : " ppm"),
                     d.LowAlarm.Value.ToString() + (d.GasDetectorType == GasType.Combustible? " %LEL" : " ppm"),
                    d.Origin.DisplayXInDefaultUnit.StringFormat(2),
                    d.Origin.DisplayYInDefaultUnit.StringFormat(2),
                    d.Origin.DisplayZInDefaultUnit.StringFormat(2),
                });
            }

            Export.CreateDataWorksheet(excelPackage, sheetName, table);
        }
        /// <summary>
        /// Same pattern for open-path detectors, with both endpoints in the default unit and
        /// "LEL.m" or "ppm.m" alarm units.
        /// </summary>
        private static void AddLineGasDetectorsToNewWorksheet(ExcelPackage excelPackage, string sheetName, List<LineGasDetector> detectors)
        {
            if (detectors == null || detectors.Count == 0)
                return;
            var table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Comments", typeof(string));
            table.Columns.Add("Group", typeof(string));
            table.Columns.Add("Type", typeof(string));
            table.Columns.Add("High Alarm Setting", typeof(string));
            table.Columns.Add("Low Alarm Setting", typeof(string));
            table.Columns.Add("X1, " + Units.UnitTypes[Project.Current.ProjectSettings.DefaultLengthUnit], typeof(double));
            table.Columns.Add("Y1, " + Units.UnitTypes[Project.Current.ProjectSettings.DefaultLengthUnit], typeof(double));
            table.Columns.Add("Z1, " + Units.UnitTypes[Project.Current.ProjectSettings.DefaultLengthUnit], typeof(double));
            table.Columns.Add("X2, " + Units.UnitTypes[Project.Current.ProjectSettings.DefaultLengthUnit], typeof(double));
            table.Columns.Add("Y2, " + Units.UnitTypes[Project.Current.ProjectSettings.DefaultLengthUnit], typeof(double));
            table.Columns.Add("Z2, " + Units.UnitTypes[Project.Current.ProjectSettings.DefaultLengthUnit], typeof(double));

            foreach (var d in detectors)
            {
                table.Rows.Add(new object[]
                {
                    d.Name,
                    d.Notes,
                    d.Group != null? d.Group.Name : "",
                    d.GasDetectorType == GasType.Combustible? "Combustible" : "Toxic",
                    d.HighAlarm.Value.ToString() + (d.GasDetectorType == GasType.Combustible? " LEL.m" : " ppm.m"),
                     d.LowAlarm.Value.ToString() + (d.GasDetectorType == GasType.Combustible? " LEL.m" : " ppm.m"),
                    d.Point1.DisplayXInDefaultUnit.StringFormat(2),
                    d.Point1.DisplayYInDefaultUnit.StringFormat(2),
                    d.Point1.DisplayZInDefaultUnit.StringFormat(2),
                     d.Point2.DisplayXInDefaultUnit.StringFormat(2),
                    d.Point2.DisplayYInDefaultUnit.StringFormat(2),
                    d.Point2.DisplayZInDefaultUnit.StringFormat(2),
                });
            }

            Export.CreateDataWorksheet(excelPackage, sheetName, table);
        }

        /// <summary>
        /// Same pattern for acoustic detectors. There are no gas type or alarm columns; azimuth and
        /// elevation come from the display angles.
        /// </summary>
        private static void AddAcousticLeakDetectorsToNewWorksheet(ExcelPackage excelPackage, string sheetName, List<AcousticLeakDetector> detectors)
        {
            if (detectors == null || detectors.Count == 0)
                return;
            var table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Comments", typeof(string));
            table.Columns.Add("Group", typeof(string)); ;
            table.Columns.Add("X, " + Units.UnitTypes[Project.Current.ProjectSettings.DefaultLengthUnit], typeof(double));
            table.Columns.Add("Y, " + Units.UnitTypes[Project.Current.ProjectSettings.DefaultLengthUnit], typeof(double));
            table.Columns.Add("Z, " + Units.UnitTypes[Project.Current.ProjectSettings.DefaultLengthUnit], typeof(double));
            table.Columns.Add("Azimuth, deg", typeof(double));
            table.Columns.Add("Elevation, deg", typeof(double));

            foreach (var d in detectors)
            {
                table.Rows.Add(new object[]
                {
                    d.Name,
                    d.Notes,
                    d.Group != null? d.Group.Name : "",
                    d.Origin.DisplayXInDefaultUnit.StringFormat(2),
                    d.Origin.DisplayYInDefaultUnit.StringFormat(2),
                    d.Origin.DisplayZInDefaultUnit.StringFormat(2),
                    d.DisplayAzimuthInDegrees.StringFormat(2),
                    d.DisplayElevationInDegrees.StringFormat(2)
                });
            }

            Export.CreateDataWorksheet(excelPackage, sheetName, table);
        }

        /// <summary>
        /// Fills the cells of the given excel package with gas detector data.
        /// </summary>
        /// <param name="p">The excel package.</param>
        /// <param name="project">The project (must be fire and gas projects).</param>
        internal static void GasDetectorLayout(ExcelPackage p, Project project)
        {
            // Writes the point, open-path and acoustic blocks in that order. All three loops share
            // the same row counter, so the blocks of all kinds stack in one column.
            var ws = CreateWorksheet(p, "Layout Summary");
            ws.Cells.Style.Fill.PatternType = ExcelFillStyle.Solid;
            ws.Cells.Style.Fill.BackgroundColor.SetColor(Color.White);

            var row = 2;
            var col = 2;
            var lineCol = 3;

            int chartRow;
            foreach (var d in project.GasProject.PointGasDetectors.Where(d => d.Enabled))
            {
                chartRow = row;
                SetHeader(ws, "Point Gas Detector: " + d.Name, ref row, col);

                if (d.Notes != "")
                {
                    SetSubHeader(ws, "Installation", ref row, col);
                    SetRowInfo(ws, "Notes : ", d.Notes, ref row, col);
                }

                if (d.Group != null)
                {
                    SetSubHeader(ws, "Group", ref row, col);
                    SetRowInfo(ws, "Group : ", d.Group.Name, ref row, col);
                }

                SetSubHeader(ws, "Setup", ref row, col);
                SetRowInfo(ws, "Type : ", d.GasDetectorType == GasType.Combustible? "Combustible" : "Toxic", ref row, col);
                // The alarm object goes through the object overload, so the cell receives it as-is
                // rather than as formatted text.
                SetRowInfo(ws, "High Alarm Setting : " , d.HighAlarm, ref row, col);
                SetRowInfo(ws, "Low Alarm Setting : ", d.LowAlarm, ref row, col);

                SetSubHeader(ws, "Location", ref row, col);
                SetRowInfo(ws, "X : ", d.Origin.DisplayX, d.Origin.Unit, ref row, col);
                SetRowInfo(ws, "Y : ", d.Origin.DisplayY, d.Origin.Unit, ref row, col);
                SetRowInfo(ws, "Z : ", d.Origin.DisplayZ, d.Origin.Unit, ref row, col);

                // Each block is closed the same way: step back to its last row, border it from
                // chartRow, and skip one blank row.
                row--;
                ws.Cells[chartRow, col, row, lineCol].Style.Border.BorderAround(ExcelBorderStyle.Thin, System.Drawing.Color.FromArgb(BorderColor.ToArgb()));
                row += 2;
            }

            foreach (var d in project.GasProject.LineGasDetectors.Where(d => d.Enabled))
            {
                chartRow = row;
                SetHeader(ws, "Open-Path Gas Detector: " + d.Name, ref row, col);

                if (d.Notes != "")
                {
                    SetSubHeader(ws, "Installation", ref row, col);
                    SetRowInfo(ws, "Notes : ", d.Notes, ref row, col);
                }

                if (d.Group != null)
                {
                    SetSubHeader(ws, "Group", ref row, col);
                    SetRowInfo(ws, "Group : ", d.Group.Name, ref row, col);
                }

                SetSubHeader(ws, "Setup", ref row, col);
                SetRowInfo(ws, "Type : ", d.GasDetectorType == GasType.Combustible? "Combustible" : "Toxic", ref row, col);
                SetRowInfo(ws, "High Alarm Setting : ", d.HighAlarm, ref row, col);
                SetRowInfo(ws, "Low Alarm Setting : ", d.LowAlarm, ref row, col);

                SetSubHeader(ws, "Location 1", ref row, col);
                SetRowInfo(ws, "X : ", d.Point1.DisplayX, d.Point1.Unit, ref row, col);
                SetRowInfo(ws, "Y : ", d.Point1.DisplayY, d.Point1.Unit, ref row, col);
                SetRowInfo(ws, "Z : ", d.Point1.DisplayZ, d.Point1.Unit, ref row, col);

                SetSubHeader(ws, "Location 2", ref row, col);
                SetRowInfo(ws, "X : ", d.Point2.DisplayX, d.Point2.Unit, ref row, col);
                SetRowInfo(ws, "Y : ", d.Point2.DisplayY, d.Point2.Unit, ref row, col);
                SetRowInfo(ws, "Z : ", d.Point2.DisplayZ, d.Point2.Unit, ref row, col);

                row--;
                ws.Cells[chartRow, col, row, lineCol].Style.Border.BorderAround(ExcelBorderStyle.Thin, System.Drawing.Color.FromArgb(BorderColor.ToArgb()));
                row += 2;
            }

            foreach (var d in project.GasProject.AcousticDetectors.Where(d => d.Enabled))
            {
                chartRow = row;
                SetHeader(ws, "Acoustic Leak Detector: " + d.Name, ref row, col);

                if (d.Notes != "")
                {
                    SetSubHeader(ws, "Installation", ref row, col);
                    SetRowInfo(ws, "Notes : ", d.Notes, ref row, col);
                }

                if (d.Group != null)
                {
                    SetSubHeader(ws, "Group", ref row, col);
                    SetRowInfo(ws, "Group : ", d.Group.Name, ref row, col);
                }

                SetSubHeader(ws, "Location", ref row, col);
                SetRowInfo(ws, "X : ", d.Origin.DisplayX, d.Origin.Unit, ref row, col);
                SetRowInfo(ws, "Y : ", d.Origin.DisplayY, d.Origin.Unit, ref row, col);
                SetRowInfo(ws, "Z : ", d.Origin.DisplayZ, d.Origin.Unit, ref row, col);

                SetSubHeader(ws, "Orientation", ref row, col);
                SetRowInfo(ws, "Azimuth : ", Math.Round(d.DisplayAzimuthInDegrees), "°", ref row, col);
                SetRowInfo(ws, "Elevation : ", Math.Round(d.DisplayElevationInDegrees), "°", ref row, col);

                row--;
                ws.Cells[chartRow, col, row, lineCol].Style.Border.BorderAround(ExcelBorderStyle.Thin, System.Drawing.Color.FromArgb(BorderColor.ToArgb()));
                row += 2;
            }

            ws.Column(col).AutoFit(20, 30);
            ws.Column(lineCol).AutoFit(45, 60);
        }

        /// <summary>
        /// Writes a bold, centred title merged across the label and value columns, sets the row
        /// height to 22, and moves row down by one.
        /// </summary>
        internal static void SetHeader(ExcelWorksheet ws, string headerText, ref int row, int col)
        {
            ws.Cells[row, col].Value = headerText;
            ws.Cells[row, col, row, col + 1].Merge = true;
            ws.Cells[row, col, row, col + 1].AutoFitColumns();
            ws.Cells[row, col].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            ws.Cells[row, col].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            ws.Cells[row, col].Style.Font.Bold = true;
            ws.Cells[row, col].Style.Font.Size = TableTitleFont.Size;

            ws.Row(row).Height = 22;
            row++;
        }

        /// <summary>
        /// Writes a bold, left-aligned section name with a thin BorderColor line under both
        /// columns, then moves row down by one.
        /// </summary>
        internal static void SetSubHeader(ExcelWorksheet ws, string headerText, ref int row, int col)
        {
            ws.Cells[row, col].Value = headerText;
            ws.Cells[row, col].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
            ws.Cells[row, col].Style.VerticalAlignment = ExcelVerticalAlignment.Bottom;
            ws.Cells[row, col].Style.Font.Bold = true;
            ws.Cells[row, col].Style.Font.Size = TableSubTitleFont.Size;
            ws.Cells[row, col, row, col + 1].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
            ws.Cells[row, col, row, col + 1].Style.Border.Bottom.Color.SetColor(Color.FromArgb(BorderColor.ToArgb()));
            row++;
        }

        /// <summary>
        /// Writes a right-aligned label and a left-aligned, wrapping value in the next column, then
        /// moves row down by one. The value is stored as the object given, so numbers stay numeric
        /// and strings stay text.
        /// </summary>
        internal static void SetRowInfo(ExcelWorksheet ws, string str1, object value, ref int row, int col)
        {
            ws.Cells[row, col].Value = str1;
            ws.Cells[row, col].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
            ws.Cells[row, col].Style.VerticalAlignment = ExcelVerticalAlignment.Top;
            ws.Cells[row, col + 1].Value = value;
            ws.Cells[row, col + 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
            ws.Cells[row, col + 1].Style.VerticalAlignment = ExcelVerticalAlignment.Top;
            ws.Cells[row, col + 1].Style.WrapText = true;

            row++;
        }

        /// <summary>
        /// Formats the number with StringFormat(2), appends the unit text, and stores the result as
        /// a string cell.
        /// </summary>
        private static void SetRowInfo(ExcelWorksheet ws, string str1, double num, string unitString, ref int row, int col)
        {
            var str2 = num.StringFormat(2) + unitString;
            SetRowInfo(ws, str1, str2, ref row, col);
        }

        /// <summary>
        /// Builds a bracketed unit suffix from Units.UnitTypes and then uses the formatted-number
        /// overload.
        /// </summary>
        private static void SetRowInfo(ExcelWorksheet ws, string str1, double num, LengthUnit unit, ref int row, int col)
        {
            SetRowInfo(ws, str1, num, " [ " + Units.UnitTypes[unit] + " ]", ref row, col);
        }
        #endregion

        #region Equipment Export

        /// <summary>
        /// Model sizes are in metres, using 0.0254 m per inch. The body is 0.254 m long.
        /// </summary>
        static double flameDetectorModelLength = 10 * 0.0254; // 10 inch
        /// <summary>
        /// The body radius is 0.0762 m.
        /// </summary>
        static double flameDetectorModelRadius = 3 * 0.0254; // 3 inch
        /// <summary>
        /// The arrow shaft radius is 0.0381 m.
        /// </summary>
        static double ArrowRadius = 1.5 * 0.0254;
        /// <summary>
        /// The arrow length is 2 × 15 × 0.0254 = 0.762 m.
        /// </summary>
        static double ArrowLength = 1.0 * 2 * 0.0254 * 15; // 30 inch

        /// <summary>
        /// The gas detector body is 0.2032 m long and 0.1016 m in radius. These values are used by
        /// the DGN export.
        /// </summary>
        static double gasDetectorLength = 0.2032; // 8"
        static double gasDetectorRadius = 0.1016; // 4"


        /// <summary>
        /// Draws each enabled detector into a new metric DWG file, with one layer per detector kind
        /// that has members and one group per detector. Every coordinate is scaled by multiplier.
        /// There is no try here, so Teigha or file errors reach the caller.
        /// </summary>
        internal static void ExportToDWG(string path, List<Detector> detectors, bool includeLabels = true, bool includeFOV = false, bool includeArrow = true, bool includeBeam = true, double multiplier = 1)
        {
            // A zero or negative multiplier falls back to 1, so the geometry is never collapsed or
            // mirrored.
            if (multiplier <= 0)
                multiplier = 1;
            // Detectors are split by kind, and disabled ones are dropped. The "is" filter comes
            // before "as", so the casts never yield null.
            var flameDetectors = detectors.Where(d => d.Enabled && d is FlameDetector).Select(d => d as FlameDetector).ToList();
            var pointGasDetectors = detectors.Where(d => d.Enabled && d is PointGasDetector).Select(d => d as PointGasDetector).ToList();
            var lineGasDetectors = detectors.Where(d => d.Enabled && d is LineGasDetector).Select(d => d as LineGasDetector).ToList();
            var acousticGasDetectors = detectors.Where(d => d.Enabled && d is AcousticLeakDetector).Select(d => d as AcousticLeakDetector).ToList();

            // Teigha must be initialised before the host app can create a database.
            TeighaServices.EnsureInitialized();
            // The database is the outermost using, so every object opened from it is disposed
            // first. The file is written inside the innermost block, while everything is still
            // open.
            using (OdDbDatabase database = (TeighaServices.DWGHostApp.createDatabase(true, MeasurementValue.kMetric)))
            {
                using (OdDbBlockTableRecord model = (OdDbBlockTableRecord)database.getModelSpaceId().safeOpenObject(OpenMode.kForWrite))
                {
                    using (OdDbDictionary dictionary = (OdDbDictionary)database.getGroupDictionaryId().safeOpenObject(OpenMode.kForWrite))
                    {
                        // Sets the drawing's summary title. The info object is disposed right
                        // after it is put back.
                        using (OdDbDatabaseSummaryInfo info = TD_Db.oddbGetSummaryInfo(database))
                        {
                            info.setTitle("Detector Layout");
                            TD_Db.oddbPutSummaryInfo(info);
                        }

                        // INSUNITS marks drawing units as metres, which matches the metre-based
                        // mesh coordinates when multiplier is 1.
                        database.setINSUNITS(UnitsValue.kUnitsMeters);

                        // A layer is created only for kinds that have detectors, so the file gets
                        // no empty layers.
                        if (flameDetectors.Count > 0)
                        {
                            using (var layerTable = (OdDbLayerTable)database.getLayerTableId().safeOpenObject(OpenMode.kForWrite))
                            {
                                using (var layer = OdDbLayerTableRecord.createObject())
                                {
                                    layer.setName("Flame Detectors");
                                    layer.setColorIndex(1);
                                    // The layer is added to the table before any entity uses
                                    // layer.objectId(), because an object has a usable id only
                                    // once it belongs to the database.
                                    layerTable.add(layer);

                                    foreach (var d in flameDetectors)
                                    {
                                        // The viewing direction runs from the detector origin
                                        // towards the first point of its ray mesh, normalised to
                                        // unit length. At least one ray is required.
                                        Vector3D dir = Vector3D.Subtract(new Point3D(d.RayMesh.Rays[0].X, d.RayMesh.Rays[0].Y, d.RayMesh.Rays[0].Z), d.Origin);
                                        dir.Normalize();

                                        Point3D p0 = d.Origin;
                                        using (var flameDetector = OdDbGroup.createObject())
                                        {
                                            // A group is stored in the group dictionary under the
                                            // detector's name before entities are appended to it.
                                            dictionary.setAt(d.Name, flameDetector);

                                            using (OdDbPolyFaceMesh meshConeBase = OdDbPolyFaceMesh.createObject())
                                            using (OdDbPolyFaceMesh meshConeTip = OdDbPolyFaceMesh.createObject())
                                            {
                                                // p1 is the back end of the body, 0.254 m behind the
                                                // origin along the viewing direction.
                                                Point3D p1 = p0 - dir * flameDetectorModelLength;

                                                // setDatabaseDefaults applies the database's default
                                                // entity properties before the meshes are filled and
                                                // added.
                                                meshConeBase.setDatabaseDefaults(model.database());
                                                meshConeTip.setDatabaseDefaults(model.database());

                                                // The body runs from 0.254 m to 0.0254 m behind the
                                                // origin, and the wider tip runs from 0.0508 m
                                                // behind to the origin. The two therefore overlap by
                                                // 0.0254 m. Passing only r0 makes each piece a
                                                // cylinder.
                                                SetCone(meshConeBase, p1, p0 - 0.1 * dir * flameDetectorModelLength, flameDetectorModelRadius, System.Drawing.Color.Red, multiplier);
                                                SetCone(meshConeTip, p0 - 0.2 * dir * flameDetectorModelLength, p0, 1.1 * flameDetectorModelRadius, System.Drawing.Color.DarkGray, multiplier);

                                                meshConeBase.setLayer(layer.objectId());
                                                meshConeTip.setLayer(layer.objectId());

                                                // Entities are appended to model space first. That
                                                // gives them the ids the group then references.
                                                model.appendOdDbEntity(meshConeBase);
                                                model.appendOdDbEntity(meshConeTip);

                                                flameDetector.append(meshConeBase.objectId());
                                                flameDetector.append(meshConeTip.objectId());
                                            }

                                            if (includeArrow)
                                            {
                                                using (OdDbPolyFaceMesh meshArrow = OdDbPolyFaceMesh.createObject())
                                                {
                                                    // The arrow starts at the detector origin and points
                                                    // along the viewing direction. Its last two size
                                                    // arguments are 3 × ArrowRadius = 0.1143 m and half
                                                    // of ArrowLength = 0.381 m.
                                                    MeshToDWGPolyFaceMesh(devDept.Eyeshot.Entities.Mesh.CreateArrow(p0, dir, ArrowRadius, ArrowLength, 3 * ArrowRadius, 0.5 * ArrowLength), meshArrow, System.Drawing.Color.Yellow, multiplier);

                                                    meshArrow.setLayer(layer.objectId());
                                                    model.appendOdDbEntity(meshArrow);
                                                    flameDetector.append(meshArrow.objectId());
                                                }
                                            }

                                            if (includeFOV)
                                            {
                                                using (OdDbPolyFaceMesh meshFov = OdDbPolyFaceMesh.createObject())
                                                {
                                                    // The field of view uses the detector's unobstructed
                                                    // FOV mesh, coloured with the detector's own entity
                                                    // colour.
                                                    MeshToDWGPolyFaceMesh(d.GetUnobstructedFOVMesh(), meshFov, d.EntityColor, multiplier);

                                                    meshFov.setLayer(layer.objectId());
                                                    model.appendOdDbEntity(meshFov);
                                                    flameDetector.append(meshFov.objectId());
                                                }
                                            }

                                            if (includeLabels)
                                            {
                                                // The label joins the same layer and group, so it
                                                // moves with the detector in CAD tools.
                                                AddLabelsDWG(model, d, layer.objectId(), flameDetector, multiplier);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (pointGasDetectors.Count > 0)
                        {
                            using (var layerTable = (OdDbLayerTable)database.getLayerTableId().safeOpenObject(OpenMode.kForWrite))
                            {
                                using (var layer = OdDbLayerTableRecord.createObject())
                                {
                                    layer.setName("Point Gas Detectors");
                                    layer.setColorIndex(4);
                                    layerTable.add(layer);
                                    foreach (var d in pointGasDetectors)
                                    {
                                        using (var gasDetector = OdDbGroup.createObject())
                                        {
                                            dictionary.setAt(d.Name, gasDetector);

                                            // Each mesh in the detector's model entities becomes
                                            // one polyface mesh with that mesh's own colour.
                                            // Entities that are not meshes are skipped.
                                            for (int i = 0; i < d.ModelEntities.Count; i++)
                                            {
                                                var entity = d.ModelEntities[i];
                                                if (entity is devDept.Eyeshot.Entities.Mesh)
                                                {
                                                    using (OdDbPolyFaceMesh pointGasDetectorDWG = OdDbPolyFaceMesh.createObject())
                                                    {
                                                        MeshToDWGPolyFaceMesh(entity as devDept.Eyeshot.Entities.Mesh, pointGasDetectorDWG, (entity as devDept.Eyeshot.Entities.Mesh).Color, multiplier);

                                                        pointGasDetectorDWG.setLayer(layer.objectId());
                                                        model.appendOdDbEntity(pointGasDetectorDWG);
                                                        gasDetector.append(pointGasDetectorDWG.objectId());
                                                    }
                                                }
                                            }

                                            if (includeFOV)
                                            {
                                                using (OdDbPolyFaceMesh meshFov = OdDbPolyFaceMesh.createObject())
                                                {
                                                    // The gas field of view is the detector's first
                                                    // entity, converted as a mesh.
                                                    MeshToDWGPolyFaceMesh(d.Entities[0] as devDept.Eyeshot.Entities.Mesh, meshFov, d.EntityColor, multiplier);

                                                    meshFov.setLayer(layer.objectId());
                                                    model.appendOdDbEntity(meshFov);
                                                    gasDetector.append(meshFov.objectId());
                                                }
                                            }

                                            if (includeLabels)
                                            {
                                                AddLabelsDWG(model, d, layer.objectId(), gasDetector, multiplier);
                                            }
                                        }

                                    }
                                }
                            }
                        }

                        if (lineGasDetectors.Count > 0)
                        {
                            using (var layerTable = (OdDbLayerTable)database.getLayerTableId().safeOpenObject(OpenMode.kForWrite))
                            {
                                using (var layer = OdDbLayerTableRecord.createObject())
                                {
                                    layer.setName("Open-Path Gas Detectors");
                                    layer.setColorIndex(6);
                                    layerTable.add(layer);

                                    foreach (var d in lineGasDetectors)
                                    {
                                        using (var gasDetector = OdDbGroup.createObject())
                                        {
                                            dictionary.setAt(d.Name, gasDetector);

                                            for (int i = 0; i < d.ModelEntities.Count; i++)
                                            {
                                                // When the beam is not wanted, the third model
                                                // entity (index 2) is skipped. Every other model
                                                // mesh is converted.
                                                if (i == 2 && !includeBeam)
                                                    continue;
                                                var entity = d.ModelEntities[i];
                                                if (entity is devDept.Eyeshot.Entities.Mesh)
                                                {
                                                    using (OdDbPolyFaceMesh lineGasDetectorDWG = OdDbPolyFaceMesh.createObject())
                                                    {
                                                        MeshToDWGPolyFaceMesh(entity as devDept.Eyeshot.Entities.Mesh, lineGasDetectorDWG, (entity as devDept.Eyeshot.Entities.Mesh).Color, multiplier);

                                                        lineGasDetectorDWG.setLayer(layer.objectId());
                                                        model.appendOdDbEntity(lineGasDetectorDWG);
                                                        gasDetector.append(lineGasDetectorDWG.objectId());
                                                    }
                                                }
                                            }

                                            if (includeFOV)
                                            {
                                                using (OdDbPolyFaceMesh meshFov = OdDbPolyFaceMesh.createObject())
                                                {
                                                    MeshToDWGPolyFaceMesh(d.Entities[0] as devDept.Eyeshot.Entities.Mesh, meshFov, d.EntityColor, multiplier);

                                                    meshFov.setLayer(layer.objectId());
                                                    model.appendOdDbEntity(meshFov);
                                                    gasDetector.append(meshFov.objectId());
                                                }
                                            }

                                            if (includeLabels)
                                            {
                                                AddLabelsDWG(model, d, layer.objectId(), gasDetector, multiplier);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (acousticGasDetectors.Count > 0)
                        {
                            using (var layerTable = (OdDbLayerTable)database.getLayerTableId().safeOpenObject(OpenMode.kForWrite))
                            {
                                using (var layer = OdDbLayerTableRecord.createObject())
                                {
                                    layer.setName("Acoustic Leak Detectors");
                                    layer.setColorIndex(3);
                                    layerTable.add(layer);

                                    foreach (var d in acousticGasDetectors)
                                    {
                                        using (var gasDetector = OdDbGroup.createObject())
                                        {
                                            dictionary.setAt(d.Name, gasDetector);

                                            for (int i = 0; i < d.ModelEntities.Count; i++)
                                            {
                                                var entity = d.ModelEntities[i];
                                                if (entity is devDept.Eyeshot.Entities.Mesh)
                                                {
                                                    using (OdDbPolyFaceMesh gasDetectorDWG = OdDbPolyFaceMesh.createObject())
                                                    {
                                                        MeshToDWGPolyFaceMesh(entity as devDept.Eyeshot.Entities.Mesh, gasDetectorDWG, (entity as devDept.Eyeshot.Entities.Mesh).Color, multiplier);

                                                        gasDetectorDWG.setLayer(layer.objectId());
                                                        model.appendOdDbEntity(gasDetectorDWG);
                                                        gasDetector.append(gasDetectorDWG.objectId());
                                                    }
                                                }
                                            }

                                            if (includeFOV)
                                            {
                                                using (OdDbPolyFaceMesh meshFov = OdDbPolyFaceMesh.createObject())
                                                {
                                                    MeshToDWGPolyFaceMesh(d.Entities[0] as devDept.Eyeshot.Entities.Mesh, meshFov, d.EntityColor, multiplier);

                                                    meshFov.setLayer(layer.objectId());
                                                    model.appendOdDbEntity(meshFov);
                                                    gasDetector.append(meshFov.objectId());
                                                }
                                            }

                                            if (includeLabels)
                                            {
                                                AddLabelsDWG(model, d, layer.objectId(), gasDetector, multiplier);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The file is saved as DWG while all objects are still open, before the
                        // usings dispose them.
                        database.writeFile(path, SaveType.kDwg, DwgVersion.vAC15);
                    }
                }
            }

            // Reached only if the write succeeded, after every Teigha object has been disposed.
            ShowFileImportConfirmation(path);
        }

        /// <summary>
        /// Exports the detectors in the given project into a .dgn file at the given filepath.
        /// </summary>
        /// <param name="path">The new .dgn file path.</param>
        /// <param name="detectors">The list containing detectors whose layout will be exported in DGN format.</param>
        /// <param name="multiplier">The unit multiplier.</param>
        internal static void ExportToDGN(string path, List<Detector> detectors, bool includeLabels = true, bool includeFOV = false, bool includeArrow = true, bool includeBeam = true, double multiplier = 1)
        {
            // As in the DWG export, a zero or negative multiplier falls back to 1.
            if (multiplier <= 0)
                multiplier = 1;
            var flameDetectors = detectors.Where(d => d.Enabled && d is FlameDetector).Select(d => d as FlameDetector).ToList();
            var pointGasDetectors = detectors.Where(d => d.Enabled && d is PointGasDetector).Select(d => d as PointGasDetector).ToList();
            var lineGasDetectors = detectors.Where(d => d.Enabled && d is LineGasDetector).Select(d => d as LineGasDetector).ToList();
            var acousticGasDetectors = detectors.Where(d => d.Enabled && d is AcousticLeakDetector).Select(d => d as AcousticLeakDetector).ToList();

            TeighaServices.EnsureInitialized();
            // The DGN database is the outer using, and the model opened for writing from it is
            // disposed first.
            using (OdDgDatabase database = (TeighaServices.DGNHostApp.createDatabase()))
            {
                using (OdDgModel model = (OdDgModel)database.getDefaultModelId().safeOpenObject(OpenMode.kForWrite))
                {
                    // Sets the DGN summary title. The info object is released when its using ends.
                    using (var info = TG_Db.oddgGetSummaryInformation(database))
                    {
                        info.setTitle("Detector Layout");
                    }

                    using (OdDgModel.UnitDescription descr = new OdDgModel.UnitDescription())
                    {
                        // Master and sub units are both inches, and sub units are the working
                        // unit. Coordinates are still metres times multiplier: a detector 1 m from
                        // the origin lands 1 unit away with multiplier 1, and about 39.37 units
                        // away with a multiplier of 39.37.
                        OdDgModel.fillUnitDescriptor(OdDgModel.UnitMeasure.kMeasureInches, descr);
                        model.setMasterUnit(descr);

                        OdDgModel.fillUnitDescriptor(OdDgModel.UnitMeasure.kMeasureInches, descr);
                        model.setSubUnit(descr);

                        model.setWorkingUnit(OdDgModel.WorkingUnit.kWuSubUnit);
                    }


                    // Create a default color table based on default color palette 
                    var ct = model.database().getColorTable(OpenMode.kForWrite);
                    if (ct != null)
                        ct.Palette = OdDgColorTable.DefaultPalette;
                    var n = (uint)ct.Palette.Length;

                    List<System.Drawing.Color> palette = new List<System.Drawing.Color>((int)n);
                    // The RGB list is filled in colour-table index order, so a position in the
                    // list is also a DGN colour index. That is what lets GetNearestColor return
                    // indices usable by setColorIndex.
                    for (uint idx = 0; idx < n; ++idx)
                    {
                        var color = OdDgColorTable.lookupTrueColor(database, idx);
                        palette.Add(System.Drawing.Color.FromArgb(color.red(), color.green(), color.blue()));
                    }

                    // Each named colour is mapped once to the nearest palette entry. The resulting
                    // indices are reused for every element below.
                    uint red = GetNearestColor(palette, System.Drawing.Color.Red);
                    uint green = GetNearestColor(palette, System.Drawing.Color.Green);
                    uint blue = GetNearestColor(palette, System.Drawing.Color.Blue);
                    uint yellow = GetNearestColor(palette, System.Drawing.Color.Yellow);
                    uint black = GetNearestColor(palette, System.Drawing.Color.Black);
                    uint white = GetNearestColor(palette, System.Drawing.Color.White);

                    if (flameDetectors.Count > 0)
                    {
                        // Each detector kind gets its own level, added to the level table before
                        // its elementId is used on elements.
                        using (var level = OdDgLevelTableRecord.createObject())
                        {
                            level.setName("Flame Detectors");
                            level.setElementColorIndex(1);
                            level.setElementLineWeight(1);
                            level.setIsDisplayedFlag(true);
                            using (var levelTable = database.getLevelTable(OpenMode.kForWrite))
                            {
                                levelTable.add(level);
                            }

                            foreach (var d in flameDetectors)
                            {
                                // The direction is computed as in the DWG export: from the origin
                                // towards the first ray point, normalised.
                                Vector3D dir = Vector3D.Subtract(new Point3D(d.RayMesh.Rays[0].X, d.RayMesh.Rays[0].Y, d.RayMesh.Rays[0].Z), d.Origin);
                                dir.Normalize();

                                Point3D p0 = d.Origin;
                                using (var meshConeBase = OdDgMeshFaceLoops.createObject())
                                using (var meshConeTip = OdDgMeshFaceLoops.createObject())
                                {
                                    Point3D p1 = p0 - dir * flameDetectorModelLength;

                                    // The body and tip use the same proportions as the DWG model,
                                    // but are coloured by palette index. Their offsets are 0.254,
                                    // 0.0254 and 0.0508 m from the origin.
                                    SetCone(meshConeBase, p1, p0 - 0.1 * dir * flameDetectorModelLength, flameDetectorModelRadius, red, multiplier);
                                    SetCone(meshConeTip, p0 - 0.2 * dir * flameDetectorModelLength, p0, 1.1 * flameDetectorModelRadius, black, multiplier);

                                    meshConeBase.setLevelId(level.elementId());
                                    meshConeTip.setLevelId(level.elementId());

                                    model.addElement(meshConeBase);
                                    model.addElement(meshConeTip);
                                }

                                if (includeArrow)
                                {
                                    using (OdDgMeshFaceLoops meshArrow = OdDgMeshFaceLoops.createObject())
                                    {
                                        MeshToDGNMesh(devDept.Eyeshot.Entities.Mesh.CreateArrow(p0, dir, ArrowRadius, ArrowLength, 3 * ArrowRadius, 0.5 * ArrowLength), meshArrow, yellow, multiplier);

                                        meshArrow.setLevelId(level.elementId());
                                        model.addElement(meshArrow);
                                    }
                                }

                                // Labels are passed the white palette index and the detector's
                                // level.
                                if (includeLabels)
                                    AddLabelsDGN(model, d, level.elementId(), white);
                            }
                        }
                    }

                    if (pointGasDetectors.Count > 0)
                    {
                        using (var level = OdDgLevelTableRecord.createObject())
                        {
                            level.setName("Point Gas Detectors");
                            level.setElementColorIndex(1);
                            level.setElementLineWeight(1);
                            level.setIsDisplayedFlag(true);
                            using (var levelTable = database.getLevelTable(OpenMode.kForWrite))
                            {
                                levelTable.add(level);
                            }

                            foreach (var d in pointGasDetectors)
                            {
                                Point3D p0 = d.Origin;
                                // Point detectors are drawn along a fixed +X axis, with a
                                // half-length of 0.1016 m.
                                Vector3D dir = new Vector3D(gasDetectorLength / 2, 0, 0);

                                using (var meshCylinder = OdDgMeshFaceLoops.createObject())
                                using (var meshConeTip = OdDgMeshFaceLoops.createObject())
                                {
                                    // The body spans 0.2032 m centred on the origin. The tip band
                                    // spans ±0.04064 m at 1.1 times the radius. Both use raw
                                    // colour-table indices rather than palette lookups.
                                    SetCone(meshCylinder, p0 - dir, p0 + dir, gasDetectorRadius, 3, multiplier);
                                    SetCone(meshConeTip, p0 - 0.2 * dir, p0 + 0.2 * dir, 1.1 * gasDetectorRadius, 255, multiplier);

                                    meshCylinder.setLevelId(level.elementId());
                                    meshConeTip.setLevelId(level.elementId());

                                    model.addElement(meshCylinder);
                                    model.addElement(meshConeTip);
                                }

                                if (includeLabels)
                                    AddLabelsDGN(model, d, level.elementId(), white);
                            }
                        }
                    }

                    if (lineGasDetectors.Count > 0)
                    {
                        using (var level = OdDgLevelTableRecord.createObject())
                        {
                            level.setName("Open-Path Gas Detectors");
                            level.setElementColorIndex(1);
                            level.setElementLineWeight(1);
                            level.setIsDisplayedFlag(true);
                            using (var levelTable = database.getLevelTable(OpenMode.kForWrite))
                            {
                                levelTable.add(level);
                            }

                            foreach (var d in lineGasDetectors)
                            {
                                Point3D p0 = d.Point1;
                                Point3D p1 = d.Point2;

                                // The unit direction runs from Point1 to Point2. dirHalf is 0.1016
                                // m long in that direction.
                                Vector3D dir = Vector3D.Subtract(p1, p0);
                                dir.Normalize();

                                Vector3D dirHalf = gasDetectorLength / 2 * dir;

                                using (var meshCylinder1 = OdDgMeshFaceLoops.createObject())
                                using (var meshCylinder2 = OdDgMeshFaceLoops.createObject())
                                using (var meshCylinderTip1 = OdDgMeshFaceLoops.createObject())
                                using (var meshBeam = OdDgMeshFaceLoops.createObject())
                                using (var meshCylinderTip2 = OdDgMeshFaceLoops.createObject())
                                {
                                    // The housings extend outward from each endpoint and the tips
                                    // point inward. With Point1 at (0,0,0) and Point2 at (10,0,0),
                                    // the housings run from 0 to −0.1016 and from 10 to 10.1016.
                                    // The tips reach 0.1016 inwards at a radius of 0.06096 m, and
                                    // the beam spans 0 to 10 at a radius of 0.01016 m.
                                    SetCone(meshCylinder1, p0, p0 - dirHalf, gasDetectorRadius, blue, multiplier);
                                    SetCone(meshCylinderTip1, p0, p0 + dirHalf, 0.6 * gasDetectorRadius, black, multiplier);

                                    SetCone(meshBeam, p0, p1, 0.1 * gasDetectorRadius, red, multiplier);

                                    SetCone(meshCylinder2, p1, p1 + dirHalf, gasDetectorRadius, blue, multiplier);
                                    SetCone(meshCylinderTip2, p1, p1 - dirHalf, 0.6 * gasDetectorRadius, black, multiplier);

                                    meshCylinder1.setLevelId(level.elementId());
                                    meshCylinderTip1.setLevelId(level.elementId());

                                    meshBeam.setLevelId(level.elementId());

                                    meshCylinder2.setLevelId(level.elementId());
                                    meshCylinderTip2.setLevelId(level.elementId());

                                    model.addElement(meshCylinder1);
                                    model.addElement(meshCylinderTip1);

                                    // The beam mesh is always built but is added to the model only
                                    // when includeBeam is set.
                                    if (includeBeam)
                                        model.addElement(meshBeam);

                                    model.addElement(meshCylinder2);
                                    model.addElement(meshCylinderTip2);
                                }


                                if (includeLabels)
                                    AddLabelsDGN(model, d, level.elementId(), white);
                            }
                        }
                    }

                    if (acousticGasDetectors.Count > 0)
                    {
                        using (var level = OdDgLevelTableRecord.createObject())
                        {
                            level.setName("Acoustic Leak Detectors");
                            level.setElementColorIndex(1);
                            level.setElementLineWeight(1);
                            level.setIsDisplayedFlag(true);
                            using (var levelTable = database.getLevelTable(OpenMode.kForWrite))
                            {
                                levelTable.add(level);
                            }

                            foreach (var d in acousticGasDetectors)
                            {
                                using (var meshBody = OdDgMeshFaceLoops.createObject())
                                using (var meshCylinderTip = OdDgMeshFaceLoops.createObject())
                                {
                                    // Setting the flag makes the elements take their colour from
                                    // the colour-table index, not from a true colour.
                                    meshBody.setUseColorTableIndexesFlag(true);
                                    meshCylinderTip.setUseColorTableIndexesFlag(true);

                                    meshBody.setColorIndex(black);
                                    meshCylinderTip.setColorIndex(green);

                                    // The first two model entities are taken as the body and the
                                    // tip, and coloured with the black and green palette indices.
                                    MeshToDGNMesh(d.ModelEntities[0] as devDept.Eyeshot.Entities.Mesh, meshBody, black, multiplier);
                                    MeshToDGNMesh(d.ModelEntities[1] as devDept.Eyeshot.Entities.Mesh, meshCylinderTip, green, multiplier);

                                    meshBody.setLevelId(level.elementId());
                                    meshCylinderTip.setLevelId(level.elementId());

                                    model.addElement(meshBody);
                                    model.addElement(meshCylinderTip);
                                }

                                if (includeLabels)
                                    AddLabelsDGN(model, d, level.elementId(), white);
                            }
                        }
                    }
                    // The file is written while the model and database are still open.
                    database.writeFile(path);
                }
            }
            ShowFileImportConfirmation(path);
        }


        /// <summary>
        /// Returns the colour-table index of the palette entry closest to color. OrderBy is stable,
        /// so ties go to the earlier entry, and IndexOf then finds the first identical entry. An
        /// empty palette makes First throw.
        /// </summary>
        private static uint GetNearestColor(List<System.Drawing.Color> palette, System.Drawing.Color color)
        {
            return (uint)palette.IndexOf(palette.OrderBy(c => DistanceBetweenColors(c, color)).First());
        }

        /// <summary>
        /// Sums the absolute differences of R, G, B and A. For example, (255,0,0,255) against
        /// (200,20,0,255) gives 55 + 20 + 0 + 0 = 75.
        /// </summary>
        private static int DistanceBetweenColors(System.Drawing.Color color1, System.Drawing.Color color2)
        {
            return Math.Abs(color1.R - color2.R) + Math.Abs(color1.G - color2.G) + Math.Abs(color1.B - color2.B) + Math.Abs(color1.A - color2.A);
        }

        private static void SetCone(OdDgMeshFaceLoops dgnMesh, Point3D p0, Point3D p1, double r0, uint colorIndex, double multiplier)
        {
            // Passing r0 as both radii makes the cone a cylinder.
            SetCone(dgnMesh, p0, p1, r0, r0, colorIndex, multiplier);
        }

        /// <summary>
        /// The cone runs from radius r0 at p0 to radius r1 at p1, with 20 smooth slices around its
        /// axis. The result is scaled by multiplier.
        /// </summary>
        private static void SetCone(OdDgMeshFaceLoops dgnMesh, Point3D p0, Point3D p1, double r0, double r1, uint colorIndex, double multiplier)
        {
            // The mesh is built in metres and then scaled by multiplier during the copy.
            MeshToDGNMesh(devDept.Eyeshot.Entities.Mesh.CreateCone(r0, r1, p0, p1, 20, meshNatureType.Smooth), dgnMesh, colorIndex, multiplier);
        }

        /// <summary>
        /// Copies an Eyeshot mesh into a DGN face-loop mesh. Point and face counts are declared
        /// before anything is added. colorIndex is an index into the DGN colour table, not an RGB
        /// value. Every vertex is scaled by multiplier, as in the DWG conversion.
        /// </summary>
        private static void MeshToDGNMesh(devDept.Eyeshot.Entities.Mesh m, OdDgMeshFaceLoops dgnMesh, uint colorIndex, double multiplier)
        {
            // Point and face counts are declared before any point or face is added.
            dgnMesh.setPointsNumber((uint)m.Vertices.Length);
            dgnMesh.setFacesNumber((uint)m.Triangles.Length);

            foreach (var v in m.Vertices)
            {
                // Each vertex is scaled by multiplier as it is copied, so a multiplier of 2
                // doubles every coordinate.
                using (OdGePoint3d vertex = new OdGePoint3d(v.X * multiplier, v.Y * multiplier, v.Z * multiplier))
                {
                    dgnMesh.addPoint(vertex);
                }
            }

            foreach (var t in m.Triangles)
            {
                // Each Eyeshot triangle becomes a three-point face loop. The point indices stay
                // zero-based, matching the order in which points were added above.
                using (var face = VerticesArray.Repeat(new OdDgMeshFaceLoops.FacePoint(), 3))
                {
                    face[0].m_pointIndex = (uint)t.V1; 
                    face[1].m_pointIndex = (uint)t.V2;
                    face[2].m_pointIndex = (uint)t.V3;
                    dgnMesh.addFace(face);
                }
            }

            // The colour is applied last, after the geometry has been filled in.
            dgnMesh.setColorIndex(colorIndex);
        }

        private static void SetCone(OdDbPolyFaceMesh mesh, Point3D p0, Point3D p1, double r0, System.Drawing.Color color, double multiplier)
        {
            SetCone(mesh, p0, p1, r0,  r0, color, multiplier);
        }

        /// <summary>
        /// Same cone construction as the DGN overload, but the result is coloured by RGB.
        /// </summary>
        private static void SetCone(OdDbPolyFaceMesh mesh, Point3D p0, Point3D p1, double r0, double r1, System.Drawing.Color color, double multiplier)
        {
            MeshToDWGPolyFaceMesh(devDept.Eyeshot.Entities.Mesh.CreateCone(r0, r1, p0, p1, 20, meshNatureType.Smooth), mesh, color, multiplier);
        }

        /// <summary>
        /// Copies an Eyeshot mesh into a DWG polyface mesh with coordinates scaled by multiplier.
        /// The mesh colour is set from RGB and its transparency from alpha.
        /// </summary>
        private static void MeshToDWGPolyFaceMesh(devDept.Eyeshot.Entities.Mesh m, OdDbPolyFaceMesh dwgMesh, System.Drawing.Color color, double multiplier)
        {
            foreach (var v in m.Vertices)
            {
                using (OdDbPolyFaceMeshVertex vertex = OdDbPolyFaceMeshVertex.createObject())
                {
                    // The vertex is appended to the mesh first and given its position afterwards.
                    dwgMesh.appendVertex(vertex);
                    vertex.setPosition(new OdGePoint3d(v.X * multiplier, v.Y * multiplier, v.Z * multiplier));
                }
            }


            foreach (var t in m.Triangles)
            {
                using (OdDbFaceRecord face = OdDbFaceRecord.createObject())
                {
                    dwgMesh.appendFaceRecord(face);
                    // Polyface face records use 1-based vertex numbers, hence the +1 on each
                    // index. Because the numbers are cast to short, vertex numbers must stay at or
                    // below 32767.
                    face.setVertexAt(0, (short)(t.V1 + 1));
                    face.setVertexAt(1, (short)(t.V2 + 1));
                    face.setVertexAt(2, (short)(t.V3 + 1));
                    // A 0 in the fourth slot leaves it unused, so the record describes a triangle.
                    face.setVertexAt(3, 0);
                }
            }

            // The colour is set by RGB through the kByColor method, and the transparency is taken
            // from the colour's alpha channel.
            using (OdCmColor col = new OdCmColor(OdCmEntityColor.Items_ColorMethod.kByColor))
            {
                col.setRGB(color.R, color.G, color.B);
                dwgMesh.transparency().setMethod(OdCmTransparency.transparencyMethod.kByAlpha);
                dwgMesh.setColor(col);
                dwgMesh.setTransparency(new OdCmTransparency(color.A));
            }
        }

        /// <summary>
        /// Places a label next to the detector. Non-flame detectors get an offset of 0.254 m in +Y.
        /// Flame detectors use their direction scaled to 1.05 × 0.254 m, flattened to the XY plane
        /// and turned a quarter-turn about Z.
        /// </summary>
        private static Point3D GetLabelPosition(Detector d)
        {
            Vector3D normVector = new Vector3D(0, flameDetectorModelLength, 0);
            if (d is FlameDetector)
            {
                var det = d as FlameDetector;
                Vector3D dirVec = det.GetDetectorDirectionVector();

                normVector = dirVec * flameDetectorModelLength * 1.05;
                // Z is zeroed without renormalising, so a tilted detector gets a shorter offset. A
                // direction of (0.6,0,−0.8) becomes (0.16,0,0).
                normVector.Z = 0;

                // The sign of the quarter-turn depends on whether the direction points towards +Y.
                // A direction of (1,0,0) is turned +90°, giving an offset of (0,0.2667,0). A
                // direction of (0,1,0) is turned −90°, giving (0.2667,0,0).
                Transformation rot = new Rotation(((dirVec.Y > 0 ? -0.5 : 0.5) * Math.PI), Vector3D.AxisZ);
                normVector.TransformBy(rot);
            }
            return d.Origin + normVector;
        }


        private static void AddLabelsDWG(OdDbBlockTableRecord model, Detector d, OdDbObjectId layerID, OdDbGroup group, double multiplier)
        {
            // Scaling the label position by multiplier keeps the label aligned with the geometry,
            // which is scaled the same way.
            var pos = GetLabelPosition(d) * multiplier;
            using (OdDbText label = OdDbText.createObject())
            {
                label.setPosition(new OdGePoint3d(pos.X, pos.Y, pos.Z));
                // The text height is the flame body length, 0.254 m, times multiplier, whatever
                // the detector kind.
                label.setHeight(flameDetectorModelLength * multiplier);
                label.setTextString(d.Name);
                label.setLayer(layerID);
                label.setColorIndex(7);
                // The label is appended to model space before its id goes into the detector's
                // group.
                model.appendOdDbEntity(label);
                group.append(label.objectId());
            }
        }

        private static void AddLabelsDGN(OdDgModel model, Detector d, OdDgElementId layerID, uint color)
        {

        }

        #endregion

        #region Optimization Export

        /// <summary>
        /// Builds three sheets, for coverage, fitness and detector count, from the optimisation
        /// history and writes them in one call. Failures go to HandleFileSavingException.
        /// </summary>
        internal static void ExportOptimizationDataExcel(string path, CommonZone zone, List<GeneticAlgorithmData> oneCoverageCollection, List<GeneticAlgorithmData> twoCoverageCollection, GeneticAlgorithmData maxFitnessCollection, GeneticAlgorithmData meanFitnessCollection, GeneticAlgorithmData diversity, GeneticAlgorithmData numDetectorsCollection)
        {
            try
            {
                var excelPackage = CreateWorkbook(true, "Optimization Results");

                CoverageData(excelPackage, oneCoverageCollection, twoCoverageCollection, zone);
                FitnessData(excelPackage, maxFitnessCollection, meanFitnessCollection, diversity);

                NumDetectors(excelPackage, numDetectorsCollection);

                File.WriteAllBytes(path, excelPackage.GetAsByteArray());

                ShowFileSaveConfirmation(path);
            }
            catch (Exception e)
            {
                HandleFileSavingException(e);
            }
        }

        internal static void CoverageData(ExcelPackage p, List<GeneticAlgorithmData> oneCoverageCollection, List<GeneticAlgorithmData> twoCoverageCollection,
            CommonZone zone)
        {
            var ws = CreateWorksheet(p, "Coverage");
            ws.Cells.Style.Fill.PatternType = ExcelFillStyle.Solid;
            ws.Cells.Style.Fill.BackgroundColor.SetColor(Color.White);

            // Index 0 of the collections holds the whole zone, and index i ≥ 1 holds subzone i −
            // 1. Each index gets its own table placed side by side on the same rows.
            for (var i = 0; i < oneCoverageCollection.Count; i++)
            {
                if (i == 0)
                {
                    int row = 2;
                    int col = 2;
                    int lineCol = col + 2;
                    int chartRow = row;
                    SetCoverageHeader(ws, "Zone: " + zone.Name, ref row, col);

                    SetCoverageSubHeader(ws, ref row, col);
                    // The two-coverage series is read at the same indices, so both collections
                    // must have the same shape.
                    for (var g = 0; g < oneCoverageCollection[i].Count; g++)
                        SetCoverageRowInfo(ws, oneCoverageCollection[i][g].Generation, oneCoverageCollection[i][g].Value, twoCoverageCollection[i][g].Value, ref row, col);

                    ws.Cells[chartRow, col, row, lineCol].Style.Border.BorderAround(ExcelBorderStyle.Thin, System.Drawing.Color.FromArgb(BorderColor.ToArgb()));
                }
                else
                {
                    int row = 2;
                    // Subzone tables start at column 3 + 3i. The zone table uses columns 2 to 4,
                    // subzone 0 uses 6 to 8 and subzone 1 uses 9 to 11, so only column 5 is left
                    // blank.
                    int col = 3 + i * 3;
                    int lineCol = col + 2;
                    int chartRow = row;
                    // The collection must not hold more entries than the zone has subzones plus
                    // one.
                    SetCoverageHeader(ws, "Zone: " + zone.BaseZone.Subzones[i - 1].Name, ref row, col);

                    SetCoverageSubHeader(ws, ref row, col);
                    for (var g = 0; g < oneCoverageCollection[i].Count; g++)
                        SetCoverageRowInfo(ws, oneCoverageCollection[i][g].Generation, oneCoverageCollection[i][g].Value, twoCoverageCollection[i][g].Value, ref row, col);

                    ws.Cells[chartRow, col, row, lineCol].Style.Border.BorderAround(ExcelBorderStyle.Thin, System.Drawing.Color.FromArgb(BorderColor.ToArgb()));
                }
            }
        }

        /// <summary>
        /// Writes a four-column table (generation, max fitness, mean fitness, diversity) and then a
        /// scatter-line chart of the three series against generation.
        /// </summary>
        internal static void FitnessData(ExcelPackage p,
             GeneticAlgorithmData maxFitnessCollection, GeneticAlgorithmData meanFitnessCollection, GeneticAlgorithmData diversity)
        {
            var ws = CreateWorksheet(p, "Fitness");
            ws.Cells.Style.Fill.PatternType = ExcelFillStyle.Solid;
            ws.Cells.Style.Fill.BackgroundColor.SetColor(Color.White);

            int row = 2;
            int col = 2;
            int lineCol = col + 3;
            int chartRow = row;
            SetFitnessHeader(ws, "Fitness", ref row, col);
            SetFitnessSubHeader(ws, ref row, col);
            // The four collections are read at the same generation index, so meanFitness and
            // diversity must be at least as long as maxFitness.
            for (var g = 0; g < maxFitnessCollection.Count; g++)
                SetFitnessRowInfo(ws, maxFitnessCollection[g].Generation, maxFitnessCollection[g].Value, meanFitnessCollection[g].Value, diversity[g].Value, ref row, col);

            ws.Cells[chartRow, col, row, lineCol].Style.Border.BorderAround(ExcelBorderStyle.Thin, System.Drawing.Color.FromArgb(BorderColor.ToArgb()));

            var chart = ws.Drawings.AddChart("Fitness History", eChartType.XYScatterLinesNoMarkers);
            // The chart is anchored at the table's top row with zero pixel offsets, at column
            // index lineCol + 3 = 8, a few columns to the right of the table.
            chart.SetPosition(chartRow, 0, lineCol + 3, 0);
            chart.SetSize(800, 600);
            chart.XAxis.MinorTickMark = eAxisTickMark.None;
            chart.YAxis.MinorTickMark = eAxisTickMark.None;

            // Major gridline elements are removed from the chart's XML to leave a plain plot area.
            var chartGridLines = chart.ChartXml.GetElementsByTagName("c:majorGridlines");
            for (int i = 0; i < chartGridLines.Count; i++)
            {
                chartGridLines[i].ParentNode.RemoveChild(chartGridLines[i]);
            }

            chart.XAxis.Title.Text = "Generation";
            chart.XAxis.Title.Font.Size = ChartAxisTitleFont.Size;
            chart.YAxis.Title.Text = "Fitness";
            chart.YAxis.Title.Font.Size = ChartAxisTitleFont.Size;
            chart.Border.Fill.Style = eFillStyle.NoFill;

            // Data rows run from chartRow + 2, below the title and the column headers, to row − 1,
            // the last written row. For 50 generations, that is rows 4 to 53. Column col supplies
            // the X values.
            chart.Series.Add(ws.Cells[chartRow + 2, col + 1, row - 1, col + 1], ws.Cells[chartRow + 2, col, row - 1, col]).Header = "Max Fitness";
            chart.Series.Add(ws.Cells[chartRow + 2, col + 2, row - 1, col + 2], ws.Cells[chartRow + 2, col, row - 1, col]).Header = "Mean Fitness";
            chart.Series.Add(ws.Cells[chartRow + 2, col + 3, row - 1, col + 3], ws.Cells[chartRow + 2, col, row - 1, col]).Header = "Diversity";


        }

        /// <summary>
        /// Writes a generation and detector-count table and a single-series chart of count against
        /// generation.
        /// </summary>
        internal static void NumDetectors(ExcelPackage p,
             GeneticAlgorithmData numDetectorsCollection)
        {
            var ws = CreateWorksheet(p, "Detector Count");
            ws.Cells.Style.Fill.PatternType = ExcelFillStyle.Solid;
            ws.Cells.Style.Fill.BackgroundColor.SetColor(Color.White);

            int row = 2;
            int col = 2;
            int lineCol = col + 1;
            int chartRow = row;
            SetHeader(ws, "Detector Count", ref row, col);
            SetDetectorSubHeader(ws, ref row, col);
            // Each element is cast to GeneticAlgorithmDataBit as the loop reads it, and written as
            // one row.
            foreach(GeneticAlgorithmDataBit d in numDetectorsCollection)
                SetDetectorRowInfo(ws, d.Generation, d.Value, ref row, col);

            ws.Cells[chartRow, col, row, lineCol].Style.Border.BorderAround(ExcelBorderStyle.Thin, System.Drawing.Color.FromArgb(BorderColor.ToArgb()));

            var chart = ws.Drawings.AddChart("Detector Count", eChartType.XYScatterLinesNoMarkers);
            chart.SetPosition(chartRow, 0, lineCol + 3, 0);
            chart.SetSize(800, 600);
            chart.XAxis.MinorTickMark = eAxisTickMark.None;
            chart.YAxis.MinorTickMark = eAxisTickMark.None;

            var chartGridLines = chart.ChartXml.GetElementsByTagName("c:majorGridlines");
            for (int i = 0; i < chartGridLines.Count; i++)
            {
                chartGridLines[i].ParentNode.RemoveChild(chartGridLines[i]);
            }

            chart.XAxis.Title.Text = "Generation";
            chart.XAxis.Title.Font.Size = ChartAxisTitleFont.Size;
            chart.YAxis.Title.Text = "Number of Detectors";
            chart.YAxis.Title.Font.Size = ChartAxisTitleFont.Size;
            chart.Border.Fill.Style = eFillStyle.NoFill;

            // Uses the same row range rule as FitnessData. There is a single series, so the legend
            // is removed.
            chart.Series.Add(ws.Cells[chartRow + 2, col + 1, row - 1, col + 1], ws.Cells[chartRow + 2, col, row - 1, col]);
            chart.Legend.Remove();
        }

        /// <summary>
        /// Like SetHeader, but the title is merged across the three columns of a coverage table.
        /// </summary>
        internal static void SetCoverageHeader(ExcelWorksheet ws, string headerText, ref int row, int col)
        {
            ws.Cells[row, col].Value = headerText;
            ws.Cells[row, col, row, col + 2].Merge = true;
            ws.Cells[row, col].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            ws.Cells[row, col].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            ws.Cells[row, col].Style.Font.Bold = true;
            ws.Cells[row, col].Style.Font.Size = TableTitleFont.Size;

            ws.Row(row).Height = 22;
            row++;
        }
        internal static void SetCoverageSubHeader(ExcelWorksheet ws, ref int row, int col)
        {
            ws.Cells[row, col].Value = "Generation";
            ws.Cells[row, col + 1].Value = "1ooN";
            ws.Cells[row, col + 2].Value = "2ooN";
            // Styles applied to the whole row also reach the side-by-side tables that share this
            // row. All of them get the same sub-header style.
            ws.Row(row).Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            ws.Row(row).Style.VerticalAlignment = ExcelVerticalAlignment.Bottom;
            ws.Row(row).Style.Font.Bold = true;
            ws.Row(row).Style.Font.Size = TableSubTitleFont.Size;
            ws.Column(col).AutoFit();
            ws.Cells[row, col, row, col + 2].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
            ws.Cells[row, col].Style.Border.Right.Style = ExcelBorderStyle.Thin;
            ws.Cells[row, col, row, col + 2].Style.Border.Bottom.Color.SetColor(Color.FromArgb(BorderColor.ToArgb()));
            ws.Cells[row, col].Style.Border.Right.Color.SetColor(Color.FromArgb(BorderColor.ToArgb()));
            ws.Cells[row, col + 1].Style.Border.Right.Style = ExcelBorderStyle.Thin;
            ws.Cells[row, col + 1].Style.Border.Right.Color.SetColor(Color.FromArgb(BorderColor.ToArgb()));
            row++;
        }
        /// <summary>
        /// Writes one generation's row. Coverage values are rounded to 2 decimals and stay numeric,
        /// and a thin right border separates the first two columns.
        /// </summary>
        internal static void SetCoverageRowInfo(ExcelWorksheet ws, int generation, double oneCoverage, double twoCoverage, ref int row, int col)
        {
            ws.Cells[row, col].Value = (generation);
            ws.Cells[row, col].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            ws.Cells[row, col].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            ws.Cells[row, col].Style.Border.Right.Style = ExcelBorderStyle.Thin;
            ws.Cells[row, col].Style.Border.Right.Color.SetColor(Color.FromArgb(BorderColor.ToArgb()));
            ws.Cells[row, col + 1].Value = (Math.Round(oneCoverage, 2));
            ws.Cells[row, col + 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            ws.Cells[row, col + 1].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            ws.Cells[row, col + 1].Style.Border.Right.Style = ExcelBorderStyle.Thin;
            ws.Cells[row, col + 1].Style.Border.Right.Color.SetColor(Color.FromArgb(BorderColor.ToArgb()));
            ws.Cells[row, col + 1].Style.WrapText = true;
            ws.Cells[row, col + 2].Value = (Math.Round(twoCoverage, 2));
            ws.Cells[row, col + 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            ws.Cells[row, col + 2].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            ws.Cells[row, col + 2].Style.WrapText = true;
            row++;
        }

        /// <summary>
        /// Like SetCoverageHeader, but the title is merged across the four fitness columns.
        /// </summary>
        internal static void SetFitnessHeader(ExcelWorksheet ws, string headerText, ref int row, int col)
        {
            ws.Cells[row, col].Value = headerText;
            ws.Cells[row, col, row, col + 3].Merge = true;
            ws.Cells[row, col].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            ws.Cells[row, col].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            ws.Cells[row, col].Style.Font.Bold = true;
            ws.Cells[row, col].Style.Font.Size = TableTitleFont.Size;

            ws.Row(row).Height = 22;
            row++;
        }
        /// <summary>
        /// Writes the four column labels. Each column is auto-fitted to them, and thin lines
        /// separate the columns and underline the row.
        /// </summary>
        internal static void SetFitnessSubHeader(ExcelWorksheet ws, ref int row, int col)
        {
            ws.Cells[row, col].Value = "Generation";
            ws.Cells[row, col + 1].Value = "Max Fitness";
            ws.Cells[row, col + 2].Value = "Mean Fitness";
            ws.Cells[row, col + 3].Value = "Diversity";

            ws.Row(row).Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            ws.Row(row).Style.VerticalAlignment = ExcelVerticalAlignment.Bottom;
            ws.Row(row).Style.Font.Bold = true;
            ws.Row(row).Style.Font.Size = TableSubTitleFont.Size;
            ws.Column(col).AutoFit();
            ws.Column(col + 1).AutoFit();
            ws.Column(col + 2).AutoFit();
            ws.Column(col + 3).AutoFit();
            ws.Cells[row, col, row, col + 3].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
            ws.Cells[row, col, row, col + 3].Style.Border.Bottom.Color.SetColor(Color.FromArgb(BorderColor.ToArgb()));
            ws.Cells[row, col].Style.Border.Right.Style = ExcelBorderStyle.Thin;
            ws.Cells[row, col].Style.Border.Right.Color.SetColor(Color.FromArgb(BorderColor.ToArgb()));
            ws.Cells[row, col + 1].Style.Border.Right.Style = ExcelBorderStyle.Thin;
            ws.Cells[row, col + 1].Style.Border.Right.Color.SetColor(Color.FromArgb(BorderColor.ToArgb()));
            ws.Cells[row, col + 2].Style.Border.Right.Style = ExcelBorderStyle.Thin;
            ws.Cells[row, col + 2].Style.Border.Right.Color.SetColor(Color.FromArgb(BorderColor.ToArgb()));
            row++;
        }
        /// <summary>
        /// Writes one generation's row with the three fitness values rounded to 3 decimals as
        /// numbers, ready for the chart series.
        /// </summary>
        internal static void SetFitnessRowInfo(ExcelWorksheet ws, int generation, double maxFitness, double meanFitness, double diversity, ref int row, int col)
        {
            ws.Cells[row, col].Value = (generation);
            ws.Cells[row, col].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            ws.Cells[row, col].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            ws.Cells[row, col].Style.Border.Right.Style = ExcelBorderStyle.Thin;
            ws.Cells[row, col].Style.Border.Right.Color.SetColor(Color.FromArgb(BorderColor.ToArgb()));
            ws.Cells[row, col + 1].Value = (Math.Round(maxFitness, 3));
            ws.Cells[row, col + 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            ws.Cells[row, col + 1].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            ws.Cells[row, col + 1].Style.Border.Right.Style = ExcelBorderStyle.Thin;
            ws.Cells[row, col + 1].Style.Border.Right.Color.SetColor(Color.FromArgb(BorderColor.ToArgb()));
            ws.Cells[row, col + 1].Style.WrapText = true;
            ws.Cells[row, col + 2].Value = (Math.Round(meanFitness, 3));
            ws.Cells[row, col + 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            ws.Cells[row, col + 2].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            ws.Cells[row, col + 2].Style.Border.Right.Style = ExcelBorderStyle.Thin;
            ws.Cells[row, col + 2].Style.Border.Right.Color.SetColor(Color.FromArgb(BorderColor.ToArgb()));
            ws.Cells[row, col + 2].Style.WrapText = true;
            ws.Cells[row, col + 3].Value = (Math.Round(diversity, 3));
            ws.Cells[row, col + 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            ws.Cells[row, col + 3].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            ws.Cells[row, col + 3].Style.WrapText = true;
            row++;
        }

        /// <summary>
        /// Writes the two column labels for the detector count table, bold and underlined, with a
        /// separator after the generation column.
        /// </summary>
        internal static void SetDetectorSubHeader(ExcelWorksheet ws, ref int row, int col)
        {
            ws.Cells[row, col].Value = "Generation";
            ws.Cells[row, col + 1].Value = "Detector Count";
            ws.Row(row).Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            ws.Row(row).Style.VerticalAlignment = ExcelVerticalAlignment.Bottom;
            ws.Cells[row, col].Style.Font.Bold = true;
            ws.Row(row).Style.Font.Bold = true;
            ws.Row(row).Style.Font.Size = TableSubTitleFont.Size;
            ws.Column(col).AutoFit();
            ws.Column(col + 1).AutoFit();
            ws.Cells[row, col, row, col + 1].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
            ws.Cells[row, col, row, col + 1].Style.Border.Bottom.Color.SetColor(Color.FromArgb(BorderColor.ToArgb()));
            ws.Cells[row, col].Style.Border.Right.Style = ExcelBorderStyle.Thin;
            ws.Cells[row, col].Style.Border.Right.Color.SetColor(Color.FromArgb(BorderColor.ToArgb()));
            row++;
        }
        /// <summary>
        /// Writes one generation's detector count unrounded, as the value in the collection.
        /// </summary>
        internal static void SetDetectorRowInfo(ExcelWorksheet ws, int generation, double value, ref int row, int col)
        {
            ws.Cells[row, col].Value = (generation);
            ws.Cells[row, col].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            ws.Cells[row, col].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            ws.Cells[row, col].Style.Border.Right.Style = ExcelBorderStyle.Thin;
            ws.Cells[row, col].Style.Border.Right.Color.SetColor(Color.FromArgb(BorderColor.ToArgb()));
            ws.Cells[row, col + 1].Value = (value);
            ws.Cells[row, col + 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            ws.Cells[row, col + 1].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            ws.Cells[row, col + 1].Style.WrapText = true;
            row++;
        }

        #endregion
    }
}
