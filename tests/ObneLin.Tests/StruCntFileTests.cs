/*
 * Tests the StruCntFile text format end to end. The cases cover importing a sample and exporting
 * it back, building a file in code, catalogue lookups, unit conversions, the error codes raised by
 * malformed input, and reading older record layouts. Inputs are written to temp files with
 * platform line endings. Exports are compared with their inputs as sorted blocks, not as raw text.
 */
using System;
using System.IO;
using System.Linq;
using EvmeNia.Section;
using ObneLin;
using ObneLin.Records;
using Xunit;

public class StruCntFileTests
{
    /// <summary>
    /// A minimal valid start of a file, a version line followed by header lines and a closing '*'
    /// line, to which the error tests append single records.
    /// </summary>
    const string Header = "VERSION 2.0\n1\nPROJECT=\nENGINEER=\nDESCRIPTION=\nCOMPANY=\nCMP_LOGO=\n1\n*\n";
    static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

    static string TempFile(string content)
    {
        string path = Path.GetTempFileName();
        // Every \n is turned into the platform newline, so the reader meets real line endings.
        File.WriteAllText(path, content.Replace("\n", Environment.NewLine));
        return path;
    }

    // The blocks between "*" lines, in sorted order: Export writes the records in any order.
    static string[] Blocks(string path)
    {
        string text = File.ReadAllText(path).Replace("\r", "");
        // Splitting on lines that hold only '*' gives one block per record; empty parts and the
        // EOF block are dropped before an ordinal sort, so both files compare alike.
        return text.Split(new[] { "\n*\n" }, StringSplitOptions.RemoveEmptyEntries)
            .Select(b => b.Trim('\n')).Where(b => !b.StartsWith("EOF<")).OrderBy(b => b, StringComparer.Ordinal).ToArray();
    }

    static ExceptionSolraVel ImportError(string content)
    {
        return Assert.Throws<ExceptionSolraVel>(() => new StruCntFile().Import(TempFile(content)));
    }

    [Fact]
    public void ReadAndWriteBack_KeepsEveryRecord()
    {
        string input = Path.Combine(Dir, "moment.txt");
        StruCntFile file = new StruCntFile();
        file.Import(input);
        string output = Path.GetTempFileName();
        file.Export(output);

        Assert.Equal(Blocks(input), Blocks(output));
        // The sample file holds 13 records, and each one survives the round trip.
        Assert.Equal(13, file.FileRecords.Count);
        Assert.False(file.IsStruCadSetup);
        Assert.Equal("W12X26", file.Column.Column.Section.Profile.Name);
        Assert.Equal("A572-50", file.EndPlateBmLeft.Plate.Grade);
        Assert.Equal(0.75, file.EndPlateBmLeft.Plate.Thickness);
        Assert.Equal("7/8 A490-X", file.BoltgridEndPlateLeft.Bolt.Designation);
        Assert.Equal(0.9375, file.BoltgridEndPlateLeft.Hole.Diameter);
        Assert.Equal(WELD_TYPE.FILLET, file.TopWasher.Weld.Type);
        Assert.Equal(12.2, file.HaunchLeft.Haunch.Profile.Depth);
        Assert.Equal(1.6, file.ExtraData.GetValue("LOAD_FACTOR"));
    }

    [Fact]
    public void BuildInCode_TakesSectionsFromTheCatalogue()
    {
        StruCntFile file = new StruCntFile();
        file.AddHeader(DESIGN_CODE.AISC, "built", "co", "eng", "proj", "desc", "", true);
        file.AddConnectionType((int)CON_TYPE_AISC.FrmMoment);
        // The lower-case name w12*26 is found in the catalogue and read back as W12X26 with
        // catalog W.
        file.AddColumn("w12*26", "A992", DESIGN_CODE.AISC);
        // A name missing from the catalogue is still accepted, and it is read back with the
        // catalog text "null".
        file.AddBeamLeft("W99X1", "A992", DESIGN_CODE.AISC, 0.0, 0.0);
        StruCntPlateBeamLeftWebRec plate = new StruCntPlateBeamLeftWebRec();
        plate.Plate.Thickness = 0.375;
        file.AddConnectionData(plate);
        file.AddExtraData("LOAD_FACTOR", 1.4);
        string path = Path.GetTempFileName();
        file.Export(path);

        StruCntFile read = new StruCntFile();
        read.Import(path);
        Assert.Equal("W12X26", read.Column.Column.Section.Profile.Name);
        Assert.Equal("W", read.Column.Column.Section.Catalog);
        Assert.Equal("null", read.BeamLeft.Beam.Section.Catalog);
        Assert.Equal(0.375, read.PlateBmLeftWeb.Plate.Thickness);
        Assert.Equal(1.4, read.ExtraData.GetValue("LOAD_FACTOR"));
    }

    [Fact]
    public void CatalogueLookup_GivesValuesAndUnits()
    {
        SectionsDBAccess db = new SectionsDBAccess();
        Assert.True(db.ReadCatalog(Path.Combine(Dir, "Catalogs", "AISC.xml")));
        string catalog;
        SectionData section = db.FindSection("W14X22", out catalog);
        Assert.Equal("W", catalog);
        // H is 13.7 in inches; Name has no units, so GetUnitsFor returns an empty string.
        Assert.Equal(13.7, (double)section.GetValueFor("H"));
        Assert.Equal("in", section.GetUnitsFor("H"));
        Assert.Equal("", section.GetUnitsFor("Name"));
        // A section not in the loaded catalogue gives null.
        Assert.Null(db.FindSection("HEA200"));

        Assert.Equal(0.335, SteelProfileAdapter.Instance.GetProfile("AISC", "W14X22").Values[3]);
        Assert.Equal("W10X33", SteelProfileAdapter.Instance.TryGetProfileI("AISC", 9.7, 8, 0.29, 0.435, 0.5, 0.05).Name);
    }

    [Fact]
    public void UnitConversions_RoundToFourDecimals()
    {
        // Results are rounded to four decimals: 10 mm is 0.393700787 in, kept as 0.3937, and
        // 416231.4256 mm4 (25.4 to the fourth power) comes out as exactly 1.
        Assert.Equal(25.4, Units_Conversions.Inches_to_mm(1));
        Assert.Equal(0.3937, Units_Conversions.mm_to_inches(10));
        Assert.Equal(645.16, Units_Conversions.inches2_to_mm2(1));
        Assert.Equal(1.0, Units_Conversions.mm4_to_inches4(416231.4256));
    }

    /// <summary>
    /// Each case pairs one bad input with the code it must raise. An unknown version or a version
    /// line without a number, and a file with no version line, fail at the top. Then come an
    /// unknown record version, a COLUMN 1.0 record, text where a double is expected, 4.5 where an
    /// int is expected, and the same GROUT record twice.
    /// </summary>
    [Theory]
    [InlineData("VERSION 9.0\n1\n", (int)EXCEPTION_SOLRAVEL.FILE_VERSION)]
    [InlineData("VERSION\n1\n", (int)EXCEPTION_SOLRAVEL.FILE_VERSION)]
    [InlineData("* no version line\n", (int)EXCEPTION_SOLRAVEL.INVALID_FILE)]
    [InlineData(Header + "CONNECTION_TYPE\n9.9\n1\n*\n", (int)EXCEPTION_SOLRAVEL.RECORD_VERSION)]
    [InlineData(Header + "COLUMN\n1.0\n*\n", (int)EXCEPTION_SOLRAVEL.RECORD_VERSION_NS)]
    [InlineData(Header + "CONCRETE\n1.1\n1\n3,5x\n*\n", (int)EXCEPTION_SOLRAVEL.FORMAT_DOUBLE)]
    [InlineData(Header + "CONNECTION_TYPE\n1.2\n4.5\n*\n", (int)EXCEPTION_SOLRAVEL.FORMAT_INT)]
    [InlineData(Header + "GROUT\n2.0\nC\n25\n*\nGROUT\n2.0\nC\n25\n*\n", (int)EXCEPTION_SOLRAVEL.FILE_RD)]
    public void BadFile_RaisesItsError(string content, int code)
    {
        Assert.Equal((EXCEPTION_SOLRAVEL)code, ImportError(content).CodeSolraVel);
    }

    [Fact]
    public void RecordError_NamesTheRecord()
    {
        // A record's parse error carries the record keyword in its message.
        Assert.Contains("CONCRETE", ImportError(Header + "CONCRETE\n1.1\n1\nx\n*\n").Message);
    }

    [Fact]
    public void CommentsAndUnknownKeywords_AreSkipped()
    {
        StruCntFile file = new StruCntFile();
        // A tab-indented '*' line before the version is skipped, and the unknown MYSTERY record is
        // ignored, so only the header and the connection type count as records.
        file.Import(TempFile("\t* note\n" + Header + "MYSTERY\n1.0\n7\n*\nCONNECTION_TYPE\n1.2\n4\n0\n2\n*\n"));
        Assert.Equal("", file.Header.MacroDescription);
        Assert.Equal(2, file.FileRecords.Count);
        Assert.Equal(4, file.ConnectionType.ConnectionType);
        Assert.True(file.IsStruCadSetup);
    }

    [Fact]
    public void MissingFile_KeepsTheRecords()
    {
        StruCntFile file = new StruCntFile();
        file.AddConnectionType(4);
        // A missing file raises FILE_NF and leaves the records added before it in place.
        ExceptionSolraVel e = Assert.Throws<ExceptionSolraVel>(() => file.Import(Path.Combine(Dir, "none.txt")));
        Assert.Equal(EXCEPTION_SOLRAVEL.FILE_NF, e.CodeSolraVel);
        Assert.NotNull(file.ConnectionType);
    }

    [Fact]
    public void ExportWithoutHeader_IsInvalidModel()
    {
        StruCntFile file = new StruCntFile();
        file.AddConnectionType(4);
        // Export needs a header record, and without one it raises INVALID_MODEL.
        ExceptionSolraVel e = Assert.Throws<ExceptionSolraVel>(() => file.Export(Path.GetTempFileName()));
        Assert.Equal(EXCEPTION_SOLRAVEL.INVALID_MODEL, e.CodeSolraVel);
    }

    [Fact]
    public void OldRecordLayouts_AreReadIntoTheCurrentFields()
    {
        StruCntFile file = new StruCntFile();
        file.Import(TempFile(Header +
            // 1.0 bolt grid: no bolt designation, rows/columns spacing and Dy/Dx stored swapped
            "BOLTGRID_BEAM_LEFT_WEB\n1.0\nA325\n0.75\n3\n1\n0\n3\n0\n0.8125\n1.25\n1.5\n*\n" +
            // 1.1 end bolt grid: two column spacing lines, only the first one kept
            "END_BOLTGRID_BEAM_LEFT\n1.1\nA325\n0.75\n4\n2\n5.75\n5.5\n0\n0.8125\n3\n3.5\n1.5\n1.25\n2\n*\n" +
            // 1.5 plate clearance: grade and thickness instead of a plate block
            "PLATECLR_BEAMLEFTWEB\n1.5\n4\n1\n1\na36\n0.5\n*\n" +
            // 1.0 doubler plate in the 1.1 layout without the grade line, its thickness a whole number
            "DOUBLER_PLATE_WEB\n1.0\n0\n1\n0\n1\n12\n6\n6\n8\n1\nE70\n0.25\nE70\n0.3125\n1\n3\n*\n"));

        StruCntBoltgridBmLeftWebRec grid = file.BoltgridBmLeftWeb;
        // Version 1.0 carries no bolt designation, so it reads as "null"; of its last two lines,
        // 1.25 lands in Dx and 1.5 in Dy.
        Assert.Equal("null", grid.Bolt.Designation);
        Assert.Equal(new[] { 3.0, 0.0, 1.5, 1.25 }, new[] { grid.DistRows, grid.DistColumns, grid.Dy, grid.Dx });
        Assert.Equal(5.75, file.EndBoltgridBmLeft.DistColumns);
        Assert.Equal(2, file.EndBoltgridBmLeft.TypeLayout);
        // The lower-case grade a36 is stored upper-cased, and the old record still counts as
        // present.
        Assert.Equal("A36", file.PlateClrBeamLeftWeb.Plate.Grade);
        Assert.Equal(0.5, file.PlateClrBeamLeftWeb.Plate.Thickness);
        Assert.True(file.PlateClrBeamLeftWeb.Present);
        StruCntDoublerPlateRec doubler = file.DoublerPlateStiffenerAISC(DOUBLER_PLATE_CATEGORY.LeftRight);
        Assert.Equal(new[] { 8.0, 1.0, 0.25, 0.3125 }, new[] { doubler.Width, doubler.Thickness, doubler.LegSizeW, doubler.LegSizeF });
        Assert.Equal("E70", doubler.SpecW);
        Assert.Equal(new[] { WELD_TYPE.FILLET, WELD_TYPE.FILLET_BOT }, new[] { doubler.WeldTypeW, doubler.WeldTypeF });
    }
}
