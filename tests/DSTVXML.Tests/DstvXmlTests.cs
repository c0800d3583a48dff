/*
 * Converts DSTV files and a CAM text layout into DSTV-XML, then checks the result by XPath. Each
 * test writes a temp file, loads it, creates the XML and reads elements back. Every source line is
 * kept as an OriginalFile/DSTV element. DataLocation entries tie editable values to a zero-based
 * line index, so XPath position Location + 1 finds the same line. Saving and reloading must give
 * back the modifiable attributes. An update must change the converted element, its DataLocation
 * and the stored original line together.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using AC.StruCam;
using Xunit;
using Converter = DSTVXML.DSTVXML;

public class DstvXmlTests
{
    // A DSTV file: order, drawing, phase, piece, grade, quantity, profile name and code, length,
    // height, flange width, flange and web thickness, radius, weight, surface, four mitres, four texts.
    static string Dstv(string code, string mitres, string blocks)
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "ST\n** test\nORD-1\nDRW-2\nPH-3\nPC-4\nS355\n2\nSECT A&B\n" + code
                                + "\n600.00\n200.00\n100.00\n10.00\n8.00\n12.00\n30.5\n1.2\n" + mitres + "t1\nt2\nt3\nt4\n" + blocks);
        return path;
    }

    static Converter Convert(string path)
    {
        var converter = new Converter();
        Assert.True(converter.LoadFile(path));
        Assert.True(converter.CreateDSTVXML());
        return converter;
    }

    /// <summary>
    /// A null node casts to null, so an XPath that matches nothing returns null rather than
    /// throwing.
    /// </summary>
    static XmlElement One(Converter c, string xpath) => (XmlElement)c.XML.SelectSingleNode(xpath);

    [Fact]
    public void DstvFileConvertsToDstvXmlWithItsOriginalLines()
    {
        // Only the third mitre is non-zero. The AK contour runs round the 600 × 200 outline with
        // the corner from x 550 to 600, y 150 to 200 cut away, which is expected as an outer cojob
        // with a type t notch.
        string path = Dstv("I", "0\n0\n-30\n0\n",
            "BO\n v  100.00o  50.00  20.00\nAK\n v 0.00o 0.00 0.00\n v 600.00o 0.00 0.00\n v 600.00o 150.00 0.00\n"
            + " v 550.00o 150.00 0.00\n v 550.00o 200.00 0.00\n v 0.00o 200.00 0.00\n v 0.00o 0.00 0.00\nEN\n");

        Converter c = Convert(path);

        Assert.Equal(Converter.CAMFormat.DSTV, c.OriginalCAMFormat);
        Assert.Equal("ORD-1", One(c, "//workpiece").GetAttribute("order"));
        Assert.Equal("I", One(c, "//profile").GetAttribute("family"));
        Assert.Equal("-30", One(c, "//global/mi/pljob/mitre").GetAttribute("a"));
        Assert.Equal("20", One(c, "//hl[@level='v']/hljob").GetAttribute("diameter"));
        XmlElement blind = One(c, "//hl[@level='v']/bhjob");
        Assert.Equal("10", blind.GetAttribute("diameter"));
        Assert.Equal("40", blind.GetAttribute("depth"));
        Assert.Equal("outer", One(c, "//ol[@level='v']/cojob").GetAttribute("location"));
        Assert.Equal("t", One(c, "//ol/cojob/notch").GetAttribute("type"));
        var lines = c.XML.SelectNodes("//OriginalFile/DSTV").Cast<XmlElement>().Select(e => e.GetAttribute("line")).ToList();
        // There is one DSTV element per file line, in order and unchanged, including the **
        // comment line.
        Assert.Equal(File.ReadAllLines(path), lines);
    }

    [Fact]
    public void LineKeepsItsTabAndBlanksOtherControlCharacters()
    {
        Converter c = Convert(Dstv("B", "0\n0\n0\n0\n", "** a\tb\bc\nEN\n"));

        Assert.Equal("** a\tb c", One(c, "//OriginalFile/DSTV[27]").GetAttribute("line"));
    }

    [Fact]
    public void LoadedDstvXmlListsAndUpdatesItsModifiableAttributes()
    {
        string xmlPath = Path.GetTempFileName();
        Convert(Dstv("B", "0\n0\n0\n0\n", "SI\n v 300.00o 120.00 0.00 10 P1\nEN\n")).XML.Save(xmlPath);
        var c = new Converter();
        Assert.True(c.LoadXMLFile(xmlPath));

        List<StruMISAttribute> attributes = c.GetAllModifiableAttributes();
        // Location 8 is the zero-based index of the ninth line, SECT A&B, which DSTV[9] reads
        // below.
        Assert.Contains(attributes, a => a.Type == StruMISAttribute.AttributeType.ItemName && a.Data == "SECT A&B" && a.Location == 8);
        StruMISAttribute text = attributes.Single(a => a.Type == StruMISAttribute.AttributeType.ScribeText);
        Assert.Equal("P1", text.Data);
        c.UpdateAllModifiableAttributes(new List<StruMISAttribute>
        {
            new StruMISAttribute(StruMISAttribute.AttributeType.ItemName, 8, "PL200*10"),
            new StruMISAttribute(StruMISAttribute.AttributeType.ScribeText, text.Location, "P9")
        });

        Assert.Equal("PL200*10", One(c, "//plate").GetAttribute("name"));
        Assert.Equal("P9", One(c, "//sijob").GetAttribute("text"));
        Assert.Equal("PL200*10", One(c, "//DataLocation[@type='ItemName']").GetAttribute("data"));
        Assert.Equal("PL200*10", One(c, "//OriginalFile/DSTV[9]").GetAttribute("line"));
        // The scribe location is also zero-based, so its line sits at position Location + 1, with
        // only the text changed from P1 to P9.
        Assert.Equal(" v 300.00o 120.00 0.00 10 P9", One(c, "//OriginalFile/DSTV[" + (text.Location + 1) + "]").GetAttribute("line"));
    }

    [Fact]
    public void CamFileConvertsWithItsLayoutAndScribePosition()
    {
        string path = Path.GetTempFileName();
        // Row 6 holds the count 4, and the last line is the one data row under the X-ABS,Y-ABS
        // header. Its first field, 120.5, becomes the scribe x.
        File.WriteAllLines(path, new[] { "Contract : C7 Revision : R2 Mark : M3", "", "", "", "", "", "4", "", "PL10", "", "S275", "X-ABS,Y-ABS", "120.5,s,30" });

        Converter c = Convert(path);

        Assert.Equal(Converter.CAMFormat.CAMv12, c.OriginalCAMFormat);
        Assert.Equal("C7", One(c, "//workpiece").GetAttribute("order"));
        Assert.Equal("4", One(c, "//workpiece").GetAttribute("count"));
        Assert.Equal("120.5", One(c, "//sijob/vertex").GetAttribute("x"));
        Assert.Equal("120.5", One(c, "//DataLocation[@type='ScribeXLocation']").GetAttribute("data"));
        Assert.Equal("R2", One(c, "//DataLocation[@type='Drawing']").GetAttribute("data"));
    }

    [Fact]
    public void CamFileWithABlankLineAfterItsTableHeaderConverts()
    {
        string path = Path.GetTempFileName();
        File.WriteAllLines(path, new[] { "Contract : C7 Revision : R2 Mark : M3", "", "", "", "", "", "4", "", "PL10", "", "S275", "X-ABS,Y-ABS", "" });

        Converter c = Convert(path);

        Assert.Equal("C7", One(c, "//workpiece").GetAttribute("order"));
        Assert.Null(One(c, "//DataLocation[@type='ScribeXLocation']"));
    }

    [Fact]
    public void FileWithNeitherHeaderIsRefused()
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "STX\nORD-1\n");
        // STX matches neither header, and a missing file is refused with false, not an exception.
        Assert.False(new Converter().LoadFile(path));
        Assert.False(new Converter().LoadFile(path + ".missing"));
    }

    [Fact]
    public void HoleWithoutFaceIsLeftOutAndTheOthersConvert()
    {
        Converter c = Convert(Dstv("B", "0\n0\n0\n0\n", "BO\n 100.00o 50.00 22.00\n v 300.00o 50.00 18.00 0.00l 40.00 0.00 0.00\nEN\n"));

        Assert.Single(c.XML.SelectNodes("//hl/*"));
        Assert.Equal("300", One(c, "//hl[@level='v']/ohjob/vertex").GetAttribute("x"));
    }

    [Fact]
    public void XmlWithoutOneOriginalFileHasNoFormat()
    {
        var doc = new XmlDocument();
        doc.LoadXml("<NC-DATA><OriginalFile type=\"DSTV\"/><OriginalFile type=\"DSTV\"/></NC-DATA>");
        // Two OriginalFile elements make LoadXML fail. With none, the document loads but the
        // format stays Unknown.
        Assert.False(new Converter().LoadXML(doc));
        doc.LoadXml("<NC-DATA/>");
        var c = new Converter();
        Assert.True(c.LoadXML(doc));
        Assert.Equal(Converter.CAMFormat.Unknown, c.OriginalCAMFormat);
    }
}
