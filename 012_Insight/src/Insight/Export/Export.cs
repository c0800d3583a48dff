/*
 * Shared export and import helpers: Windows open and save dialogs pick a path, and the file is
 * then written as an Excel workbook through EPPlus, a PDF through iTextSharp, CSV text, a PNG
 * rendering of a WPF canvas, or XML through XmlSerializer. Excel output starts in CreateWorkbook,
 * which gives either a blank package or one loaded from an embedded cover template. Worksheet
 * builders then load DataTables at the default start cell B2 and style the headers, borders and
 * column widths. PDF documents get a footer from a page event handler that counts pages. Static
 * fields at the end of the class hold the fonts, colours, page size and Excel defaults these paths
 * share; failures are shown in modal exception windows and successes in a short notification.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

using OfficeOpenXml;
using OfficeOpenXml.Drawing.Chart;
using OfficeOpenXml.Style;

using System.Xml.Serialization;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;

using System.IO;
using System.Text;


using System.Linq;

using iTextSharp.text;
using iTextSharp.text.pdf;

using System.Data;



namespace Insight.Export
{
    /// <summary>
    /// Static helpers only; the class keeps no per-instance state, and everything shared lives in
    /// the static configuration fields.
    /// </summary>
    internal class Export
    {

        /// <summary>
        /// Shows a single-file open dialog filtered to the given types and returns the chosen path,
        /// or null if the user cancels; the list must hold at least one type, because the default
        /// extension is taken from types[0].
        /// </summary>
        internal static string ImportDialog(List<ExportFileTypes> types)
        {
            OpenFileDialog importDialog = new OpenFileDialog()
                                              {
                                                  DefaultExt = ExportFileInfo.ExportInfoDict[types[0]].Extension,
                                                  Filter = ExportFileInfo.CombinedFilterString(types),
                                                  Title = "Open File",
                                                  CheckFileExists = true,
                                                  CheckPathExists = true,
                                                  Multiselect = false
                                              };

            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as a cancel.
            var success = importDialog.ShowDialog();

            if (success == true)
            {
                // With Multiselect off, FileNames holds just the one selected file.
                return importDialog.FileNames[0];
            }

            return null;
        }

        internal static string ImportDialog(ExportFileTypes type)
        {
            return ImportDialog(new List<ExportFileTypes>(1) { type });
        }

        /// <summary>
        /// Same contract as ImportDialog but for saving: returns the chosen target path or null on
        /// cancel, with the default extension taken from the first type.
        /// </summary>
        internal static string ExportDialog(List<ExportFileTypes> types)
        {
            SaveFileDialog saveDialog = new SaveFileDialog()
                                            {
                                                DefaultExt = ExportFileInfo.ExportInfoDict[types[0]].Extension,
                                                Filter = ExportFileInfo.CombinedFilterString(types),
                                                Title = "Save File"
                                            };

            var success = saveDialog.ShowDialog();

            if (success == true)
            {
                return saveDialog.FileName;
            }

            return null;
        }

        internal static string ExportDialog(params ExportFileTypes[] types)
        {
            return ExportDialog(types.ToList());
        }

        #region ExcelSpecific

        /// <summary>
        /// Adds a sheet and returns it with the default font name and size applied to every cell;
        /// the name must not already exist in the workbook, because no renaming happens here.
        /// </summary>
        internal static ExcelWorksheet CreateWorksheet(ExcelPackage p, string sheetName)
        {
            p.Workbook.Worksheets.Add(sheetName);
            //avoid annoying OfficeOpenXml bug
            ExcelWorksheet worksheet = p.Workbook.Worksheets[sheetName];
            worksheet.Name = sheetName;

            worksheet.Cells.Style.Font.Size = ExcelDefaultFontSize;
            worksheet.Cells.Style.Font.Name = ExcelDefaultFont;

            return worksheet;
        }

        /// <summary>
        /// Keeps the name plus suffix within 30 characters, under Excel's 31-character sheet name
        /// limit. For example, a 35-character name with no suffix becomes its first 27 characters
        /// plus "...", and with suffix " (1)" the limit drops to 26, so the result is 23
        /// characters, "..." and " (1)", again 30 in total.
        /// </summary>
        private static string ShortenSheetName(string name, string suffix = null)
        {
            var maxSheetNameLength = 30;
            var suffixLength = suffix == null ? 0 : suffix.Length;
            var sheetNameLength = maxSheetNameLength - suffixLength;

            if (name.Length > sheetNameLength)
            {
                name = name.Substring(0, sheetNameLength - 3) + "...";
            }

            if (suffix != null)
            {
                return name + suffix;
            }

            return name;
        }

        /// <summary>
        /// Builds a uniquely named, white-filled sheet, optionally loads a table at the default
        /// start row or the given row, and then lets the caller adjust the sheet.
        /// </summary>
        internal static ExcelWorksheet CreateDataWorksheet(ExcelPackage p, string sheetName, DataTable data, bool leftAlignLeftColumn = false, bool addGuidelines = false, Action<ExcelWorksheet> customAction = null, int startRow = -1)
        {
            var existingNames = p.Workbook.Worksheets.Select(w => w.Name).ToList();

            var inc = 1;
            // Excel does not allow ':' in sheet names, so colons become spaces before the name is
            // shortened.
            sheetName = sheetName.Replace(':', ' ');
            var newName = ShortenSheetName(sheetName);
            // Name clashes are resolved by trying " (1)", " (2)" and so on; each attempt shortens
            // the original name again so the suffix always fits.
            while (existingNames.Contains(newName))
            {
                newName = ShortenSheetName(sheetName, " (" + inc + ")");
                ++inc;
            }

            ExcelWorksheet ws = CreateWorksheet(p, newName);

            // A solid white fill over all cells hides Excel's default gridlines on the exported
            // sheet.
            ws.Cells.Style.Fill.PatternType = ExcelFillStyle.Solid;
            ws.Cells.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.White);

            if (data != null)
            {
                // Any startRow below 1, including the default -1, falls back to the row of
                // ExcelDefaultDataStartCell, which is row 2.
                AddDataTableToWorksheet(ws, data, startRow < 1 ? ExcelDefaultDataStartCell.Start.Row : startRow, System.Drawing.Color.Black, leftAlignLeftColumn, addGuidelines);
            }

            if (customAction != null)
            {
                // The custom action runs after loading and styling, so any formatting it applies
                // overrides the defaults set above.
                customAction(ws);
            }

            return ws;
        }

        /// <summary>
        /// Convenience overload that starts the table in the default data column, column B.
        /// </summary>
        public static void AddDataTableToWorksheet(ExcelWorksheet ws, DataTable data, int startRow, System.Drawing.Color fontColor, bool leftAlignLeftColumn = false, bool addGuidelines = false)
        {
            AddDataTableToWorksheet(ws, data, startRow, ExcelDefaultDataStartCell.Start.Column, fontColor, leftAlignLeftColumn, addGuidelines);
        }

        /// <summary>
        /// Writes the table with a header row at startRow and data below it, then styles the whole
        /// sheet: centred text, fitted and wrapped columns, the given font colour, a bold bordered
        /// header and optional faint lines every five rows.
        /// </summary>
        public static void AddDataTableToWorksheet(ExcelWorksheet ws, DataTable data, int startRow, int startCol, System.Drawing.Color fontColor, bool leftAlignLeftColumn = false, bool addGuidelines = false)
        {
            // Alignment is set on the entire sheet, not just the loaded range, so other content on
            // the sheet is centred too.
            ws.Cells.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            ws.Cells.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            // Passing true writes a header row at startRow, so the first data row is startRow + 1.
            ws.Cells[startRow, startCol].LoadFromDataTable(data, true);
            if (leftAlignLeftColumn)
            {
                ws.Column(startCol).Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
            }
            // Column widths are fitted between 10 and 50; text is wrapped afterwards so long
            // values break inside the capped width instead of widening the column.
            ws.Cells.AutoFitColumns(10, 50);
            ws.Cells.Style.WrapText = true;
            ws.Cells.Style.Font.Color.SetColor(fontColor);

            // The end column comes from the sheet's used range, so the header styling reaches the
            // widest used column on the sheet, not only this table's columns.
            var endCol = ws.Dimension.End.Column;

            var headerCells = ws.Cells[startRow, startCol, startRow, endCol];
            headerCells.Style.Font.Bold = true;

            AddBorder(headerCells,
                      System.Drawing.Color.FromArgb(BorderColor.R, BorderColor.G, BorderColor.B));

            if (addGuidelines)
            {
                var lastRow = ws.Cells[ws.Dimension.Address].End.Row;
                // Guidelines are bottom borders every fifth row after the header: with startRow 2,
                // rows 7, 12, 17 and so on get a line, stopping before the last used row.
                var startGuidelines = startRow + 5;
                
                for (var i = startGuidelines; i < lastRow; i += 5)
                {
                    AddBorder(ws, i, startCol, endCol, System.Drawing.Color.LightGray);
                }
            }
        }

        /// <summary>
        /// Loads several tables side by side on the same header row with no gap columns; with
        /// startCol 2 and tables of 3 and 2 columns, the second table starts at column 5. Widths
        /// are capped at 15 here, tighter than the single-table version.
        /// </summary>
        public static void AddDataTablesToWorksheet(ExcelWorksheet ws, DataTable[] dataTables, int startRow, int startCol, System.Drawing.Color fontColor, bool leftAlignLeftColumn = false, bool addGuidelines = false)
        {
            ws.Cells.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            ws.Cells.Style.VerticalAlignment = ExcelVerticalAlignment.Center;

            var col = startCol;

            for (int i = 0; i < dataTables.Length; ++i)
            {
                ws.Cells[startRow, col].LoadFromDataTable(dataTables[i], true);
                // col advances past the table just written, so it points at the first column of
                // the next table.
                col += dataTables[i].Columns.Count;
                if (leftAlignLeftColumn)
                {
                    ws.Column(col).Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                }
            }
            ws.Cells.AutoFitColumns(10, 15);
            ws.Cells.Style.WrapText = true;
            ws.Cells.Style.Font.Color.SetColor(fontColor);


            var endCol = ws.Dimension.End.Column;

            var headerCells = ws.Cells[startRow, startCol, startRow, endCol];
            headerCells.Style.Font.Bold = true;

            AddBorder(headerCells,
                      System.Drawing.Color.FromArgb(BorderColor.R, BorderColor.G,
                                                    BorderColor.B));

            if (addGuidelines)
            {
                var lastRow = ws.Cells[ws.Dimension.Address].End.Row;
                var startGuidelines = startRow + 5;
                
                for (var i = startGuidelines; i < lastRow; i += 5)
                {
                    AddBorder(ws, i, startCol, endCol, System.Drawing.Color.LightGray);
                }
            }
        }

        /// <summary>
        /// Draws a thin bottom border under one row between the two columns, inclusive.
        /// </summary>
        internal static void AddBorder(ExcelWorksheet ws, int row, int startColumn, int endColumn, System.Drawing.Color color)
        {
            AddBorder(ws.Cells[row, startColumn, row, endColumn], color);
        }

        /// <summary>
        /// Only the bottom edge is styled; the other borders of the range are left as they are.
        /// </summary>
        internal static void AddBorder(ExcelRange cells, System.Drawing.Color color)
        {
            cells.Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
            cells.Style.Border.Bottom.Color.SetColor(color);
        }

        /// <summary>
        /// Fits columns with the font one point larger than the final size, then restores it, so
        /// columns end up slightly wider than the text needs; with the default 10 the fit runs at
        /// 11 and the sheet shows 10. The sheet must already contain data, because its used range
        /// drives every step.
        /// </summary>
        internal static void AutoFit(ExcelWorksheet ws, float fontSize = 10f)
        {
            ws.Cells[ws.Dimension.Address].Style.Font.Size = fontSize + 1f;
            ws.Cells[ws.Dimension.Address].AutoFitColumns(10, 50);
            ws.Cells[ws.Dimension.Address].Style.WrapText = true;
            ws.Cells[ws.Dimension.Address].Style.Font.Size = fontSize;
        }

        /// <summary>
        /// Stacks several tables vertically on one new sheet, starting at B2, each with a bold,
        /// bordered header and an optional number format on its data cells. The name is used as
        /// given, so it must be unique in the workbook.
        /// </summary>
        internal static ExcelWorksheet CreateMultiDataWorksheet(ExcelPackage p, string sheetName, List<DataTable> data, string numberFormat = "", bool leftAlignLeftColumn = true)
        {
            ExcelWorksheet ws = CreateWorksheet(p, sheetName);
            ws.Cells.Style.Fill.PatternType = ExcelFillStyle.Solid;
            ws.Cells.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.White);

            var currentRow = ws.Cells[ExcelDefaultDataStartCell.Address].Start.Row;
            var startCol = ws.Cells[ExcelDefaultDataStartCell.Address].Start.Column;
            for (var i = 0; i < data.Count; ++i)
            {
                // Load in data table
                ws.Cells[currentRow, startCol].LoadFromDataTable(data[i], true);

                // Bold header row
                var c1 = startCol;
                // The used range's end row and column after loading are taken as the bounds of the
                // table just written.
                var c2 = ws.Dimension.End.Column;
                var r2 = ws.Dimension.End.Row;

                var r1 = currentRow;
                var headerCells = ws.Cells[r1, c1, r1, c2];
                headerCells.Style.Font.Bold = true;
                headerCells.Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                headerCells.Style.Border.Bottom.Color.SetColor(System.Drawing.Color.FromArgb(BorderColor.R,
                                                               BorderColor.G, BorderColor.B));

                // An empty string means no number format; otherwise the format covers every data
                // row of this table below its header.
                if (numberFormat != "")
                {
                    ws.Cells[r1 + 1, c1, r2, c2].Style.Numberformat.Format = numberFormat;
                }

                // One blank row separates the tables: a table with its header on row 2 and three
                // data rows ends on row 5, so the next one starts on row 7.
                currentRow = ws.Dimension.End.Row + 2;
            }

            ws.Cells[ws.Dimension.Address].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            ws.Cells[ws.Dimension.Address].Style.VerticalAlignment = ExcelVerticalAlignment.Top;
            if (leftAlignLeftColumn)
            {
                // Left alignment goes only to column B, the first column of every stacked table.
                ws.Column(ExcelDefaultDataStartCell.Start.Column).Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
            }
            ws.Cells[ws.Dimension.Address].AutoFitColumns(10, 50);
            ws.Cells[ws.Dimension.Address].Style.WrapText = true;

            return ws;
        }

        /// <summary>
        /// Fills fixed cells on the first worksheet of a cover template: the title in C3, the
        /// current time and date in D13 and D14, and the application string in D15, followed by any
        /// non-empty project details as label/value rows.
        /// </summary>
        internal static void AddStandardCoverWorksheetData(ExcelPackage p, string title)
        {
            var pTitleCell = "C3";
            if (title == "")
            {
                title = "Cover Sheet";
            }

            // Project details start at row 5, with labels in column C (3) and values in column D;
            // each non-empty field takes the next row, so with all six fields present they fill
            // rows 5 to 10.
            int pIndx = 5, pBase = 3;
            var pTimeCell = "D13";
            var pDateCell = "D14";
            var pAppCell = "D15";

            // Index 1 is the first sheet in this EPPlus version's one-based worksheet collection,
            // which is the template's cover sheet.
            var cSheet = p.Workbook.Worksheets[1];

            cSheet.Cells[pTitleCell].Value = title;
            var time = DateTime.Now;
            // "t" gives the short time and "D" the long date, both in the current culture.
            cSheet.Cells[pTimeCell].Value = time.ToString("t");
            cSheet.Cells[pDateCell].Value = time.ToString("D");
            cSheet.Cells[pAppCell].Value = InsightAppSetup.Singleton.AppString;

            if (Project.Current.ProjectTitle != "")
            {
                cSheet.Cells[pIndx, pBase].Value = "Project : ";
                cSheet.Cells[pIndx, pBase + 1].Value = Project.Current.ProjectTitle;
                pIndx++;
            }

            if (Project.Current.Notes != "")
            {
                cSheet.Cells[pIndx, pBase].Value = "Notes : ";
                cSheet.Cells[pIndx, pBase + 1].Value = Project.Current.Notes;
                pIndx++;
            }

            if (Project.Current.ProjectLead != "")
            {
                cSheet.Cells[pIndx, pBase].Value = "Team Lead : ";
                cSheet.Cells[pIndx, pBase + 1].Value = Project.Current.ProjectLead;
                pIndx++;
            }

            if (Project.Current.ProjectTeam != "")
            {
                cSheet.Cells[pIndx, pBase].Value = "Project Team : ";
                cSheet.Cells[pIndx, pBase + 1].Value = Project.Current.ProjectTeam;
                pIndx++;
            }

            if (Project.Current.Company != "")
            {
                cSheet.Cells[pIndx, pBase].Value = "Company : ";
                cSheet.Cells[pIndx, pBase + 1].Value = Project.Current.Company;
                pIndx++;
            }

            if (Project.Current.ContactInfo != "")
            {
                cSheet.Cells[pIndx, pBase].Value = "Contact Info : ";
                cSheet.Cells[pIndx, pBase + 1].Value = Project.Current.ContactInfo;
                pIndx++;
            }
        }

        /// <summary>
        /// sheetNames and data are parallel lists: sheet i gets table i, so data needs at least as
        /// many entries as sheetNames, and a null entry produces an empty styled sheet.
        /// </summary>
        internal static ExcelPackage CreateDataWorkbook(List<string> sheetNames, List<DataTable> data, bool addCoverPage = false, string coverTitle = "")
        {
            ExcelPackage p = CreateWorkbook(addCoverPage, coverTitle);

            for (var i = 0; i < sheetNames.Count; ++i)
            {
                CreateDataWorksheet(p, sheetNames[i], data[i]);
            }

            return p;
        }

        internal static ExcelPackage CreateDataWorkbook(string sheetName, DataTable data, bool addCoverPage = false, string coverTitle = "")
        {
            return CreateDataWorkbook(new List<string>(1) { sheetName }, new List<DataTable>(1) { data }, addCoverPage,
                                      coverTitle);
        }

        /// <summary>
        /// Returns a new package, either blank or loaded from an embedded cover template that is
        /// filled with the title and project details. The caller owns the package and must save and
        /// dispose it.
        /// </summary>
        internal static ExcelPackage CreateWorkbook(bool addCoverPage = false, string coverTitle = "")
        {
            ExcelPackage p;
            if (addCoverPage)
            {
                byte[] array = null;
                // One product value selects its own template; every other value, including the
                // first branch, uses the default cover sheet.
                if (InsightAppSetup.ThisProduct == Products.Detect3D)
                {
                    array = Insight.Properties.Resources.cover_sheet;
                }
                else if (InsightAppSetup.ThisProduct == Products.inFlux)
                {
                    array = Insight.Properties.Resources.cover_sheet___influx;
                }
                else
                {
                    array = Insight.Properties.Resources.cover_sheet;
                }

                // The template bytes are loaded through a memory stream, so the embedded resource
                // itself is never modified.
                p = new ExcelPackage(new MemoryStream(array));
                AddStandardCoverWorksheetData(p, coverTitle);
            }
            else
            {
                p = new ExcelPackage();
            }

            return p;
        }

        internal static void SetWorkbookProperties(ExcelPackage p)
        {
        }

        /// <summary>
        /// Adds a line scatter chart of numData points, taking x values from column B and y values
        /// from column C of the rows just below the default header row. The chart has no legend, no
        /// minor ticks and no border, and it is 800 by 600 pixels.
        /// </summary>
        internal static void AddChart(ExcelWorksheet ws, string title, string xAxisTitle, string yAxisTitle, int numData)
        {
            ExcelChart chart = ws.Drawings.AddChart(title, eChartType.XYScatterLinesNoMarkers);

            var chartRow = ExcelDefaultDataStartCell.Start.Row + 1;
            var chartColumn = ExcelDefaultDataStartCell.Start.Column;

            // Placement is anchored to the same row as the first data row and three columns to the
            // right of the data start column, so it sits beside the two plotted columns.
            chart.SetPosition(chartRow, 0, chartColumn + 3, 0);
            chart.SetSize(800, 600);

            chart.XAxis.MinorTickMark = eAxisTickMark.None;
            chart.YAxis.MinorTickMark = eAxisTickMark.None;

            // EPPlus has no direct property for this here, so major gridline elements are removed
            // straight from the chart XML.
            var majorGridlineNodes = chart.ChartXml.GetElementsByTagName("c:majorGridlines");
            for (var i = 0; i < majorGridlineNodes.Count; ++i)
            {
                majorGridlineNodes[i].ParentNode.RemoveChild(majorGridlineNodes[i]);
            }

            chart.Legend.Remove();

            chart.XAxis.Title.Text = xAxisTitle;
            chart.XAxis.Title.Font.Size = 11;
            chart.YAxis.Title.Text = yAxisTitle;
            chart.YAxis.Title.Font.Size = 11;

            chart.Border.Fill.Style = eFillStyle.NoFill;

            chart.Title.Text = title;
            chart.Title.Font.Size = 12;
            chart.Title.Font.Bold = true;

            // The first range is the y series and the second the x series: with numData 4, y comes
            // from C3:C6 and x from B3:B6.
            chart.Series.Add(
                ws.Cells[chartRow, chartColumn + 1, chartRow + numData - 1, chartColumn + 1],
                ws.Cells[chartRow, chartColumn, chartRow + numData - 1, chartColumn]);
        }

        /// <summary>
        /// A fresh GUID becomes the column name, so the same display name can be added more than
        /// once without DataColumnCollection rejecting a duplicate; the readable name is kept in
        /// Caption.
        /// </summary>
        internal static void AddColumn(DataTable table, string name, Type dataType)
        {
            var col = new DataColumn(Guid.NewGuid().ToString(), dataType) { Caption = name };
            table.Columns.Add(col);
        }

        #endregion

        #region OfficeComponents
#pragma warning disable 1591
        /// <summary>
        /// True when an App Paths registry entry with a non-empty default value exists for the
        /// application's executable.
        /// </summary>
        internal static bool IsOfficeAppInstalled(OfficeComponent app)
        {
            return GetComponentPath(app) != string.Empty;
        }

        /// <summary>
        /// Maps the component to its executable name and reads the default value of that
        /// executable's App Paths key, trying the current user first and then the local machine.
        /// Any registry error is swallowed and leaves the result empty.
        /// </summary>
        private static string GetComponentPath(OfficeComponent _component)
        {
            var componentPath = string.Empty;
            var exe = string.Empty;

            switch (_component)
            {
                case OfficeComponent.Word:
                    exe = "winword.exe";
                    break;
                case OfficeComponent.Excel:
                    exe = "excel.exe";
                    break;
                case OfficeComponent.PowerPoint:
                    exe = "powerpnt.exe";
                    break;
                case OfficeComponent.Outlook:
                    exe = "outlook.exe";
                    break;
            }
            RegistryKey rk = Registry.CurrentUser;

            try
            {
                rk = rk.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\" + exe, false);
                if (rk != null)
                {
                    // The empty-string name reads the key's default value, which holds the
                    // executable's full path.
                    componentPath = rk.GetValue(string.Empty).ToString();
                }
            }
                // ReSharper disable EmptyGeneralCatchClause
            catch
                // ReSharper restore EmptyGeneralCatchClause
            {
            }

            // The machine-wide hive is queried only when the per-user lookup found nothing.
            rk = Registry.LocalMachine;

            if (string.IsNullOrEmpty(componentPath))
            {
                try
                {
                    rk = rk.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\" + exe, false);
                    if (rk != null)
                    {
                        componentPath = rk.GetValue(string.Empty).ToString();
                    }
                }
                    // ReSharper disable EmptyGeneralCatchClause
                catch
                    // ReSharper restore EmptyGeneralCatchClause
                {
                }
            }
            if (rk != null)
            {
                rk.Close();
            }
            return componentPath;
        }

        // ReSharper disable UnusedMember.Local
        private static int GetMajorVersion(string _path)
        {
            // Returns the file's major version number, or 0 when the file does not exist or its
            // version information cannot be read.
            var _MajorVersion = 0;

            if (File.Exists(_path))
            {
                try
                {
                    _MajorVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(_path).FileMajorPart;
                }
                    // ReSharper disable EmptyGeneralCatchClause
                catch
                    // ReSharper restore EmptyGeneralCatchClause
                {
                }
            }

            return _MajorVersion;
        }
        // ReSharper restore UnusedMember.Local
#pragma warning restore 1591
        #endregion

        internal static double ToDouble(System.Drawing.Color color)
        {
            // Packs the colour as B, G, R bytes from high to low into one number; for example, R
            // 1, G 2, B 3 gives 0x030201, which is 197121.
            return ((color.B << 8 | color.G) << 8 | color.R);
        }

        /// <summary>
        /// Writes a header line of column names if requested, then one line per row. The writer is
        /// flushed but not closed, so the caller still owns it.
        /// </summary>
        internal static void ExportDataTableToCSV(DataTable sourceTable, TextWriter writer,
                                           bool includeHeaders)
        {
            if (includeHeaders)
            {
                var headerValues = new List<string>();
                foreach (DataColumn column in sourceTable.Columns)
                {
                    headerValues.Add(column.ColumnName);
                }

                writer.WriteLine(String.Join(",", headerValues.ToArray()));
            }

            string[] items = null;
            foreach (DataRow row in sourceTable.Rows)
            {
                // A value containing a quote, comma, CR or LF is wrapped in quotes with inner
                // quotes doubled, so a"b,c becomes "a""b,c"; header names are written without this
                // quoting.
                items = row.ItemArray.Select(o => o.ToString())
                           .Select(s => s.IndexOfAny(new[] { '"', ',', '\r', '\n' }) != -1 ? "\"" + s.Replace("\"", "\"\"") + "\"" : s)
                           .ToArray();
                writer.WriteLine(String.Join(",", items));
            }

            writer.Flush();
        }

        /// <summary>
        /// Creates a Letter-size PDF document bound to a new file at path, with the page-numbering
        /// footer attached. Callers still need to call Open before adding content and Close to
        /// finish the file. On failure the error dialog is shown and null is returned.
        /// </summary>
        internal static Document CreateDocument(string path)
        {
            try
            {
                // The 20-point left and right margins match the footer, which is drawn at x = 20
                // and spans the page width minus 40.
                var doc = new Document(pageSize, 20, 20, 40, 40);

                var file = new FileStream(path, FileMode.Create);
                var writer = PdfWriter.GetInstance(doc, file);
                writer.PageEvent = new PDFFooter();

                return doc;
            }
            catch (Exception ex)
            {
                HandleFileSavingException(ex);
                return null;
            }
        }

        /// <summary>
        /// Renders the canvas at its current on-screen size to a PNG file; a null path returns
        /// quietly, and any failure is shown in the file-saving error dialog.
        /// </summary>
        internal static void ExportUIToPng(Uri path, Canvas surface)
        {
            if (path == null)
            {
                return;
            }

            try
            {
                var size = new Size(surface.ActualWidth, surface.ActualHeight);
                // Measure is given the canvas's actual size so layout is settled before rendering.
                surface.Measure(size);

                // At 96 DPI one device-independent unit equals one pixel, so the bitmap has the
                // canvas's on-screen size in pixels.
                var bitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96d, 96d, PixelFormats.Pbgra32);
                bitmap.Render(surface);

                using (var stream = new FileStream(path.LocalPath, FileMode.Create))
                {
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    encoder.Save(stream);
                }
            }
            catch (Exception ex)
            {
                HandleFileSavingException(ex);
            }
        }

        #region Serialization

        /// <summary>
        /// Asks for a target path and serializes there; cancelling the dialog gives a null path,
        /// which the overload below ignores.
        /// </summary>
        internal static void XmlSerialize<T>(T obj, bool silent = false)
        {
            XmlSerialize(ExportDialog(ExportFileTypes.XML), obj, silent);
        }

        /// <summary>
        /// Does nothing for a null object or an empty path. Otherwise it overwrites the file with
        /// the XML form of obj, using the static type T rather than the runtime type. silent
        /// suppresses both the error dialog and the success notification.
        /// </summary>
        internal static void XmlSerialize<T>(string path, T obj, bool silent = false)
        {
            if (obj == null)
                return;
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            try
            {
                using (var fs = File.Open(path, FileMode.Create))
                {
                    var serializer = new XmlSerializer(typeof(T));
                    serializer.Serialize(fs, obj);
                }
            }
            catch (Exception ex)
            {
                if (!silent)
                {
                    HandleFileSavingException(ex);
                }
                return;
            }

            // The confirmation is reached only when serialization finished without an exception.
            if (!silent)
            {
                ShowFileSaveConfirmation(path);
            }
        }

        internal static T XMLDeserialize<T>(bool silent = false)
        {
            return XMLDeserialize<T>(ImportDialog(ExportFileTypes.XML), silent);
        }

        /// <summary>
        /// Returns the object read from the file, or default(T) when the path is empty or reading
        /// fails; with silent off, a failure shows the import error dialog and a success shows the
        /// import notification.
        /// </summary>
        internal static T XMLDeserialize<T>(string path, bool silent = false)
        {
            var obj = default(T);
            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    using (var fs = File.OpenRead(path))
                    {
                        var serializer = new XmlSerializer(typeof(T));
                        obj = (T)serializer.Deserialize(fs);
                    }
                }
                catch (Exception ex)
                {
                    if (!silent)
                    {
                        HandleFileImportException(ex);
                    }
                    return default(T);
                }

                if (!silent)
                {
                    ShowFileImportConfirmation(path);
                }
            }

            return obj;
        }

        #endregion
        #region UIGlue

        /// <summary>
        /// Opens a modal window, so the calling export path waits until the user closes it.
        /// </summary>
        internal static void HandleFileSavingException(Exception ex)
        {
            new UserInterface.ExceptionWindow(ex, false, "File saving failed with the following error.").ShowDialog();
        }

        internal static void HandleFileImportException(Exception ex)
        {
            new UserInterface.ExceptionWindow(ex, false, "File import failed with the following error.").ShowDialog();
        }

        internal static void ShowFileSaveConfirmation(string path)
        {
            InsightApp.NewPunchyNotificationWindow("Save confirmation", path + " saved successfully.", 2);
        }

        internal static void ShowFileImportConfirmation(string path)
        {
            InsightApp.NewPunchyNotificationWindow("Import confirmation", path + " imported successfully.", 2);
        }

        #endregion

        #region Config

        internal const string XMLDatetimeFormat = "yyyy-MM-dd";

        /// <summary>
        /// A standard Type 1 font with Windows-1252 encoding, not embedded; every PDF font below
        /// derives from it.
        /// </summary>
        internal static BaseFont BaseFont = BaseFont.CreateFont("Helvetica", "Cp1252", false);
        internal static Font ChartTitleFont = new Font(BaseFont, 18, Font.BOLD);
        internal static Font ChartAxisTitleFont = new Font(BaseFont, 12);
        internal static Font TableTitleFont = new Font(BaseFont, 12, Font.BOLD);
        internal static Font TableSubTitleFont = new Font(BaseFont, 11, Font.BOLD);
        internal static Font TableTextFont = new Font(BaseFont, 11);
        internal static Font FooterFont = new Font(BaseFont, 9, Font.NORMAL, BaseColor.DarkGray);
        internal static float TableSpacingAfter = 20;
        /// <summary>
        /// An iText colour; the Excel code converts it to a System.Drawing colour for header
        /// borders, so both outputs share the same grey.
        /// </summary>
        internal static BaseColor BorderColor = BaseColor.LightGray;
        /// <summary>
        /// Used both for new PDF documents and for the footer width, so a change here moves both
        /// together.
        /// </summary>
        internal static Rectangle pageSize = PageSize.Letter;

        #endregion

        #region PDF Config

        /// <summary>
        /// Page event handler that numbers pages and draws a two-cell footer, product text on the
        /// left and the page number on the right, at the bottom of every page.
        /// </summary>
        internal class PDFFooter : PdfPageEventHelper
        {
            private int pageNumber = 0;

            public override void OnOpenDocument(PdfWriter writer, Document document)
            {
                base.OnOpenDocument(writer, document);

                // Resetting on open keeps the count starting at 1 if the same handler instance is
                // reused for another document.
                pageNumber = 0;
            }

            public override void OnStartPage(PdfWriter writer, Document document)
            {
                base.OnStartPage(writer, document);
                // The counter rises when each page starts, so when that page ends it already holds
                // that page's number.
                pageNumber++;
            }

            public override void OnEndPage(PdfWriter writer, Document document)
            {
                base.OnEndPage(writer, document);

                var footerTable = new PdfPTable(2);

                footerTable.SetWidths(new[] { 1f, 1f });
                // Two equal columns spanning the page width minus the two 20-point margins.
                footerTable.TotalWidth = pageSize.Width - 40;

                var userCell = new PdfPCell(new Phrase("Auto-generated report from " + InsightProductSettings.ProductNames[InsightAppSetup.ThisProduct] + System.Environment.NewLine + "www.vendor.example", FooterFont));
                userCell.Border = 0;
                userCell.PaddingTop = 15;
                userCell.BorderColor = BaseColor.Black;
                userCell.HorizontalAlignment = Element.ALIGN_LEFT;
                footerTable.AddCell(userCell);

                var pageCell = new PdfPCell(new Phrase("Page " + pageNumber, FooterFont));
                pageCell.Border = 0;
                pageCell.PaddingTop = 15;
                pageCell.BorderColor = BaseColor.Black;
                pageCell.HorizontalAlignment = Element.ALIGN_RIGHT;

                footerTable.AddCell(pageCell);
                // Rows 0 to -1 means all rows; the table is drawn on the page's direct content 10
                // points above the bottom margin, which keeps it clear of the body text.
                footerTable.WriteSelectedRows(0, -1, 20, document.Bottom + 10, writer.DirectContent);
            }

            public override void OnCloseDocument(PdfWriter writer, Document document)
            {
                base.OnCloseDocument(writer, document);
            }
        }

        #endregion

        #region Csv

        /// <summary>
        /// One CSV line's values, plus the text last produced for them by CsvFileWriter.WriteRow.
        /// </summary>
        internal class CsvRow : List<string>
        {
            internal string LineText { get; set; }
        }

        /// <summary>
        /// A StreamWriter that always overwrites the target file rather than appending to it.
        /// </summary>
        internal class CsvFileWriter : StreamWriter
        {
            internal CsvFileWriter(string filename) : base(filename, append: false) { }

            /// <summary>
            /// Joins the values with commas, quoting only values that contain a comma or a quote
            /// and doubling inner quotes, then stores the line in row.LineText and writes it.
            /// </summary>
            internal void WriteRow(CsvRow row)
            {
                StringBuilder builder = new StringBuilder();
                bool firstColumn = true;

                foreach (string value in row)
                {
                    // Add separator if this isn't the first value
                    if (!firstColumn)
                        builder.Append(',');
                    // Implement special handling for values that contain comma or quote
                    // Enclose in quotes and double up any double quotes
                    if (value.IndexOfAny(new char[] { '"', ',' }) != -1)
                        builder.AppendFormat("\"{0}\"", value.Replace("\"", "\"\""));
                    else
                        builder.Append(value);

                    firstColumn = false;
                }

                row.LineText = builder.ToString();
                WriteLine(row.LineText);
            }

        }

        #endregion

        /// <summary>
        /// Font settings applied by CreateWorksheet to every cell of every new sheet.
        /// </summary>
        internal static float ExcelDefaultFontSize = 10f;
        internal static string ExcelDefaultFont = "Calibri";
        /// <summary>
        /// B2 is where the worksheet builders load data and where AddChart expects its x and y
        /// columns to start.
        /// </summary>
        internal static ExcelAddress ExcelDefaultDataStartCell = new ExcelAddress("B2");
    }
}
