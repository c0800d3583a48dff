/*
 * Tests a DSTV reader by writing small DSTV files and checking what it parses. Dstv builds a temp
 * file from fixed header lines, a chosen profile code, height, flange width and quantity, followed
 * by the blocks under test. Read loads the file, after which a test calls ProcessAsDstvFile for
 * raw header and block records or Process for a Piece. Runs that might never end are started on a
 * task and must finish within 10 seconds.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AC.DSTV;
using AC.StruCam;
using TALLENEX.DstvReader;
using Xunit;

public class ReaderTests
{
    // A DSTV file: the header of a 600 long piece (profile code, height and flange width given), then the blocks.
    internal static string Dstv(string code, string height, string flange, string blocks, string quantity = "2")
    {
        // The eighth line is the quantity. The code follows SECT, then the length 600.00, the
        // height and the flange width, and the last four lines come back as TextInformation, with
        // t4 at index 3.
        string header = "ST\n** test\nORD-1\nDRW-2\nPH-3\nPC-4\nS355\n" + quantity + "\nSECT\n" + code
                        + "\n600.00\n" + height + "\n" + flange + "\n10.00\n8.00\n12.00\n30.5\n1.2\n0\n0\n0\n0\nt1\nt2\nt3\nt4\n";
        string path = Path.GetTempFileName();
        File.WriteAllText(path, header + blocks);
        return path;
    }

    static Reader Read(string path)
    {
        var reader = new Reader();
        reader.Read(path);
        return reader;
    }

    [Fact]
    public void ProcessAsDstvFile_ReadsHeaderAndEveryBlock()
    {
        // The second BO line, on face o with an s after its X and a fifth value, is read as a
        // top-face, spine-referenced button hole; the AK contour's five points include the
        // repeated closing point.
        string path = Dstv("I", "200.00", "100.00",
            "BO\n v  100.00o  50.00  22.00\n o  300.00s  40.00  18.00  5.00\n"
            + "AK\n v 0.00o 0.00 0.00\n v 600.00o 0.00 0.00\n v 600.00o 200.00 0.00\n v 0.00o 200.00 0.00\n v 0.00o 0.00 0.00\n"
            + "SI\n v 300.00o 120.00 0.00 10 B12 A\nKA\n 0 0 600 0 90 5\nEN\n");

        DstvData data = Read(path).ProcessAsDstvFile();

        Assert.Equal("DRW-2", data.Header.DrawingIdentification);
        Assert.Equal(2, data.Header.Quantity);
        Assert.Equal(DstvUtility.Shape.I_BEAM, data.Header.Shape);
        Assert.Equal(600.0, data.Header.Length);
        Assert.Equal("t4", data.Header.TextInformation[3]);
        Assert.Equal(2, data.Holes.Count);
        Assert.Equal(Face.TOP, data.Holes[1].Face);
        Assert.Equal(DimensionReference.Spine, data.Holes[1].DimensionReference);
        Assert.Equal(DstvHole.HoleType.BUTTON, data.Holes[1].TypeOfHole);
        Assert.Equal(5, data.ExternalContours.Single().ContourPoints.Count);
        Assert.Equal("B12 A", data.StampLists.Single().Text);
        Assert.Equal(5.0, data.BendLines.Single().BendRadius);
    }

    [Fact]
    public void Process_GivesPieceWithSortedHolesSlotAndClosedContour()
    {
        string path = Dstv("B", "100.00", "10.00",
            "BO\n v  500.00o  50.00  22.00\n v  100.00o  50.00  18.00  0.00l  40.00  0.00  0.00\n"
            + "AK\n v 0.00o 0.00 0.00\n v 0.00o 100.00 0.00\n v 600.00o 100.00 0.00\n v 600.00o 0.00 0.00\n v 0.00o 0.00 0.00\nEN\n");

        Piece piece = Read(path).Process();

        Assert.True(piece.IsAPlate());
        Assert.Equal(100.0, piece.Section.Depth);
        // Holes come back sorted by X: the slot starts at 100, its virtual end lies 40 further at
        // 140, and the plain hole is at 500.
        Assert.Equal(new[] { 100.0, 140.0, 500.0 }, piece.HoleList.Select(h => h.X));
        Hole slot = piece.HoleList[0];
        Assert.True(slot.IsSlot);
        Assert.Equal(40.0, slot.SlotLength);
        Assert.True(piece.HoleList[1].IsVirtual);
        Assert.Equal(slot.SlotId, piece.HoleList[1].SlotId);
        Profile outline = piece.Profiles.Single();
        Assert.Equal(Profile.ProfileType.EXTERNAL, outline.ProfileTypeSetting);
        // Process drops the repeated closing point, leaving 4 corners, and this clockwise order
        // gives direction -1.
        Assert.Equal(4, outline.ProfilePoints.Count);
        Assert.Equal(-1, outline.ContourDirection);
    }

    [Fact]
    public void Process_RoundedCornerIsFacetedOnItsRadius()
    {
        string path = Dstv("B", "100.00", "10.00",
            "AK\n v 0.00o 0.00 0.00\n v 0.00o 100.00 0.00\n v 280.00o 100.00 20.00\n v 300.00o 80.00 0.00\n v 300.00o 0.00 0.00\n v 0.00o 0.00 0.00\nEN\n");

        Profile outline = Read(path).Process().Profiles.Single();

        // The point (280,100) carries radius 20 and leads to (300,80), so the arc's centre is
        // (280,80); each facet point beyond both ends lies 20 from it.
        var arc = outline.ProfilePoints.Where(p => p.X > 280.001 && p.Y > 80.001).ToList();
        Assert.True(arc.Count >= 3);
        Assert.All(arc, p => Assert.Equal(20.0, Math.Sqrt((p.X - 280) * (p.X - 280) + (p.Y - 80) * (p.Y - 80)), 6));
    }

    [Fact]
    public async Task Process_ContourClosingOnItsArcStartEndsWithTheArcOnce()
    {
        var reader = Read(Dstv("B", "100.00", "10.00",
            "AK\n v 280.00o 100.00 20.00\n v 300.00o 80.00 0.00\n v 300.00o 0.00 0.00\n v 0.00o 0.00 0.00\n v 0.00o 100.00 0.00\n v 280.00o 100.00 20.00\nEN\n"));

        Task<Piece> run = Task.Run(() => reader.Process());

        // The contour starts and ends on the arc point; Process must finish within 10 seconds and
        // list no point twice.
        Assert.Same(run, await Task.WhenAny(run, Task.Delay(10000)));
        Profile outline = (await run).Profiles.Single();
        Assert.Equal(outline.ProfilePoints.Count, outline.ProfilePoints.Select(p => p.X + "," + p.Y).Distinct().Count());
    }

    [Fact]
    public async Task Process_ArcPastANotchOnTheClosingPointEnds()
    {
        var reader = Read(Dstv("B", "100.00", "10.00",
            "AK\n v 0.00o 0.00t 0.00\n v 300.00o 0.00 0.00\n v 300.00o 100.00 0.00\n v 20.00o 100.00 20.00\n v 0.00o 0.00t 0.00\nEN\n"));

        Task<Piece> run = Task.Run(() => reader.Process());

        Assert.Same(run, await Task.WhenAny(run, Task.Delay(10000)));
    }

    [Fact]
    public void Process_TeeFacesTurnAndBottomHolesMirrorAboutDepth()
    {
        string path = Dstv("T", "150.00", "120.00", "BO\n v  100.00o  40.00  18.00\n u  200.00o  30.00  18.00\nEN\n");

        Piece piece = Read(path).Process();

        Assert.Equal(Face.BOTTOM, piece.HoleList[0].Face);
        Assert.Equal(Face.RIGHT, piece.HoleList[1].Face);
        // On a T section the v face becomes BOTTOM and its Y mirrors about the depth of 150: 150 -
        // 40 = 110. The u face becomes RIGHT and keeps Y 30.
        Assert.Equal(110.0, piece.HoleList[0].Y);
        Assert.Equal(30.0, piece.HoleList[1].Y);
    }

    [Fact]
    public void CountersinkAndRoundLineAtOnePointMergeIntoOneHole()
    {
        string path = Dstv("B", "100.00", "10.00", "BO\n v  100.00o  50.00s  40.00\n v  100.00o  50.00  22.00\nEN\n");

        // The s line at (100,50) gives head diameter 40, and the plain line at the same point
        // gives diameter 22; the two merge into one COUNTER hole.
        DstvHole hole = Read(path).ProcessAsDstvFile().Holes.Single();

        Assert.Equal(DstvHole.HoleType.COUNTER, hole.TypeOfHole);
        Assert.Equal(40.0, hole.HeadDiameter);
        Assert.Equal(22.0, hole.Diameter);
    }

    [Fact]
    public void BlockKeywordOnTheLastLineEndsReading()
    {
        foreach (string last in new[] { "BO", "AK", "IK", "SI", "SL", "KO", "KA" })
        {
            // Each keyword is the file's last text, with no newline and no EN; reading must stop
            // within 10 seconds and keep the one hole.
            var reader = Read(Dstv("B", "100.00", "10.00", "BO\n v 100.00o 50.00 22.00\n" + last));
            Task<DstvData> run = Task.Run(() => reader.ProcessAsDstvFile());
            Assert.True(run.Wait(10000), last);
            Assert.Single(run.Result.Holes);
        }
    }

    [Fact]
    public void BottomDrilledSlotShiftsBothEndsOnce()
    {
        var reader = Read(Dstv("B", "100.00", "10.00", "BO\n v  100.00o  50.00  0.00  0.00l  60.00  20.00  90.00\nEN\n"));
        reader.SquareLocation = SquareHoleLocation.Bottom;

        Piece piece = reader.Process();

        Hole start = piece.HoleList.Single(h => !h.IsVirtual), end = piece.HoleList.Single(h => h.IsVirtual);
        // With the Bottom location both ends move from X 100 to 90, and the end lies 60 above the
        // start: Y 50 to 110.
        Assert.Equal(90.0, start.X, 6);
        Assert.Equal(start.X, end.X, 6);
        Assert.Equal(50.0, start.Y, 6);
        Assert.Equal(110.0, end.Y, 6);
    }

    [Fact]
    public void BadHeaderFieldsKeepDefaultsAndTheRestStaysInStep()
    {
        // An unknown code and a non-numeric quantity leave UNKNOWN and 0, yet the height after
        // them still lands in ProfileHeight.
        DstvData data = Read(Dstv("XX", "200.00", "100.00", "EN\n", quantity: "two")).ProcessAsDstvFile();
        Assert.Equal(0, data.Header.Quantity);
        Assert.Equal(DstvUtility.Shape.UNKNOWN, data.Header.Shape);
        Assert.Equal(200.0, data.Header.ProfileHeight);

        string noStart = Path.GetTempFileName();
        File.WriteAllText(noStart, "ORD-1\nDRW-2\nBO\n v 100.00o 50.00 22.00\nEN\n");
        // Without the ST start line the header fields stay unset, but the BO block is still read.
        DstvData headless = Read(noStart).ProcessAsDstvFile();
        Assert.Null(headless.Header.OrderIdentification);
        Assert.Single(headless.Holes);
    }

    [Fact]
    public void UnknownBlockAndLinesAreNotReadAsHoles()
    {
        // Only the BO hole before the stray XX line counts; lines under the TO and B1 headings are
        // not holes.
        DstvData data = Read(Dstv("B", "100.00", "10.00", "BO\n v 100.00o 50.00 22.00\n XX\nTO\n v 300.00o 50.00 22.00\nB1\n v 400.00o 50.00 22.00\nEN\n")).ProcessAsDstvFile();

        Assert.Equal(100.0, data.Holes.Single().X);
    }

    [Fact]
    public void MissingOrUnknownFaceLetter()
    {
        DstvData data = Read(Dstv("B", "100.00", "10.00",
            "BO\n 100.00o 50.00 22.00\nAK\n v 0.00o 0.00 0.00\n x 600.00o 0.00 0.00\n v 600.00o 100.00 0.00\n v 0.00o 0.00 0.00\nEN\n")).ProcessAsDstvFile();

        // A BO line with no face letter gives Face.UNKNOWN, and an AK contour with an x face line
        // yields no external contour.
        Assert.Equal(Face.UNKNOWN, data.Holes.Single().Face);
        Assert.Empty(data.ExternalContours);
    }
}
