using System;
using Tests.Shared;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using RecognizeLib;
using TeighaUtils;
using Xunit;

namespace TeighaUtils.Tests
{
    public class PrintingTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string drawing;

        public PrintingTests()
        {
            LoopbackPrinter.Start(Tuple.Create("A3", 1169, 1654), Tuple.Create("A3Rotated", 1654, 1169), Tuple.Create("A4", 827, 1169), Tuple.Create("A2", 1654, 2339));
            Directory.CreateDirectory(dir);
            drawing = Path.Combine(dir, "plan.dwg");
            File.WriteAllText(drawing, "AC1027 plan");
        }

        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// Prints the area of the drawing as a raster with the status dialog, or as publishing
        /// prints it (vector, no status dialog); returns the result, the paper chosen and the
        /// dialogs shown.
        /// </summary>
        Tuple<bool, string, List<string>> Print(AreaInfo area, double scale, bool asPublishing = false)
        {
            Printing printing = new Printing();
            string paper = null;
            printing.onDocumentPrint = doc => paper = doc.DefaultPageSettings.PaperSize.PaperName;
            bool result = false;
            List<string> dialogs = MailTests.DismissDialogs(() => result = printing.Print(drawing, 1, area, scale, false, "", true, LoopbackPrinter.Name, asPublishing, !asPublishing));
            printing.ClearPrintView();
            return Tuple.Create(result, paper, dialogs);
        }

        [Fact]
        public void DocumentIsPrintedOnItsSheet()
        {
            int jobs = LoopbackPrinter.Jobs;
            Tuple<bool, string, List<string>> printed = Print(new AreaInfo(0, 210, 0, 297), 1, true);
            Assert.True(printed.Item1);
            Assert.Equal("A4", printed.Item2);
            Assert.Empty(printed.Item3);
            Assert.Equal(jobs + 1, LoopbackPrinter.Jobs);
        }

        [Fact]
        public void SmallestMatchingSheetIsChosenInEitherOrientation()
        {
            // 420 x 297 mm lies across: only the turned A3 holds it.
            Assert.Equal("A3Rotated", Print(new AreaInfo(0, 420, 0, 297), 1).Item2);
            // Drawn at 1:2 the A4 sheet is 105 x 148.5 mm: A4 still, the smallest that holds it.
            Assert.Equal("A4", Print(new AreaInfo(0, 105, 0, 148.5), 0.5).Item2);
            // Within the tolerance of 12/100 inch a slightly larger area still takes A3.
            Assert.Equal("A3", Print(new AreaInfo(0, 299, 0, 421), 1).Item2);
        }

        [Fact]
        public void NoMatchingSheetIsReportedAndNothingPrinted()
        {
            int jobs = LoopbackPrinter.Jobs;
            Tuple<bool, string, List<string>> printed = Print(new AreaInfo(0, 1000, 0, 1000), 1);
            Assert.False(printed.Item1);
            Assert.Null(printed.Item2);
            Assert.Equal(new[] { "Ошибка печати." }, printed.Item3);
            Assert.Equal(jobs, LoopbackPrinter.Jobs);
        }
    }
}
