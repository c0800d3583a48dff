using System;
using System.Collections.Generic;
using System.IO;
using RecognizeLib;
using TeighaUtils;
using Xunit;

namespace TeighaUtils.Tests
{
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own randomly named
        /// directory.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ExportTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        string Drawing(string name)
        {
            string path = Path.Combine(dir, name);
            // The name goes into the content, so two drawings made by Drawing differ byte for
            // byte.
            File.WriteAllBytes(path, System.Text.Encoding.ASCII.GetBytes("AC1027 drawing " + name));
            return path;
        }

        [Fact]
        public void FileAndDocumentExportCopyTheDrawing()
        {
            string src = Drawing("plan.dwg");
            string file = Path.Combine(dir, "out", "plan_copy.dwg");
            // The output subfolder is created here, so the test does not depend on ExportFile
            // creating it.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            DWGExporter.ExportFile(src, file, new List<string> { dir });
            Assert.Equal(File.ReadAllBytes(src), File.ReadAllBytes(file));

            string doc = Path.Combine(dir, "out", "plan_sheet1.dwg");
            DWGExporter.ExportDocument(src, doc, 1, new AreaInfo(0, 420, 0, 297));
            // Document export is only checked for being recognized as DWG, not for matching the
            // source bytes.
            Assert.True(ReaderFileFormat.isFormatDWG(doc));
        }

        [Fact]
        public void ExportErrorsAreCollectedAndThrown()
        {
            string src = Drawing("plan.dwg");
            // An empty target name must throw with an exception whose message contains this text.
            Exception e = Assert.ThrowsAny<Exception>(() => DWGExporter.ExportFile(src, "", null));
            Assert.Contains("Некорректное имя конечного документа", e.Message);

            string text = Path.Combine(dir, "notes.txt");
            File.WriteAllText(text, "not a drawing");
            // A non-drawing source with a null folder list is still expected to be copied
            // unchanged.
            DWGExporter.ExportFile(text, Path.Combine(dir, "notes_copy.txt"), null);
            Assert.Equal("not a drawing", File.ReadAllText(Path.Combine(dir, "notes_copy.txt")));
        }

        [Fact]
        public void DocumentExportThatWritesNothingThrows()
        {
            string src = Path.Combine(dir, "plan.dgn");
            File.WriteAllText(src, "dgn drawing");
            string doc = Path.Combine(dir, "plan_sheet1.dwg");
            // A .dgn source must make ExportDocument throw rather than return silently.
            Assert.ThrowsAny<Exception>(() => DWGExporter.ExportDocument(src, doc, 1, new AreaInfo(0, 420, 0, 297)));
        }

        [Fact]
        public void PrintSettingsRoundTripThroughXml()
        {
            string file = Path.Combine(dir, "settings", "print.xml");
            // The "settings" subfolder does not exist yet, so SaveXML must create it and still
            // return true.
            Assert.True(new PrintSettings { currentPrinter = "Plotter A0", printColor = false, printToFile = true }.SaveXML(file));
            PrintSettings read = PrintSettings.LoadXML(file);
            Assert.Equal("Plotter A0", read.currentPrinter);
            Assert.False(read.printColor);
            Assert.True(read.printToFile);
            // LoadXML on a missing file must return null rather than throw.
            Assert.Null(PrintSettings.LoadXML(Path.Combine(dir, "missing.xml")));
        }

        [Fact]
        public void PrintingNeedsAnExistingDrawingAndAView()
        {
            Printing printing = new Printing();
            Assert.False(printing.Print(Path.Combine(dir, "missing.dwg"), 1, new AreaInfo(0, 210, 0, 297), 1, false));
            // The overload that takes no page number must return false when its first argument is
            // null.
            Assert.False(printing.Print(null, new AreaInfo(0, 210, 0, 297), 1, false));
        }
    }
}
