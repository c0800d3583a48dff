/*
 * Checks how the font table resolves font files by name. Each test gets its own folder under the
 * temp path, filled with placeholder font files and deleted in Dispose.
 */
using System;
using System.IO;
using SAPR_Alpha;
using Teigha.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SAPR_Alpha.Tests
{
    public class TableFontTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public TableFontTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        string Folder(string name, params string[] files)
        {
            string folder = Path.Combine(dir, name);
            Directory.CreateDirectory(folder);
            foreach (string f in files) File.WriteAllText(Path.Combine(folder, f), "font");
            return folder;
        }

        [Fact]
        public void EngineFindsAFontFileThroughTheFontTable()
        {
            string fonts = Folder("fonts", "gost_a1.shx");
            TableFont.AddPath(fonts);

            // Teigha's host services ask with a font hint and get the file from the added folder,
            // matched regardless of case. With the default hint, the same name gives "".
            string found = TeighaSVC.HOST.findFile("GOST_A1.SHX", null, OdDbBaseHostAppServices.FindFileHint.kFontFile);

            Assert.True(File.Exists(found));
            Assert.Equal("gost_a1.shx", Path.GetFileName(found));
            Assert.Equal("", TeighaSVC.HOST.findFile("gost_a1.shx", null, OdDbBaseHostAppServices.FindFileHint.kDefault));
        }

        [Fact]
        public void EarlierFolderWinsAndMissesAreRememberedUntilAPriorityFolder()
        {
            string first = Folder("first", "tab_b.shx");
            string second = Folder("second", "tab_b.shx", "tab_b.ttf");
            TableFont.AddPath(first);
            TableFont.AddPath(second);

            // Only the file name of the requested path counts, matched regardless of case, and the
            // folder added first wins. Backslashes become '/' before the comparison.
            Assert.Equal(Path.Combine(first, "tab_b.shx"), TableFont.FindFont(@"C:\cad\TAB_B.SHX").Replace('\\', '/'));

            Assert.Equal("", TableFont.FindFont("late_c.shx"));
            string late = Folder("late", "late_c.shx");
            TableFont.AddPath(late);
            // The earlier miss is remembered, so a folder added later is not searched for that
            // name until SetMainPath sets a priority folder.
            Assert.Equal("", TableFont.FindFont("late_c.shx"));
            TableFont.SetMainPath(Folder("priority"));
            Assert.Equal("late_c.shx", Path.GetFileName(TableFont.FindFont("late_c.shx")));
        }
    }
}
