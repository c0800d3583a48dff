/*
 * Parses the text lines of a DSTV NC file into a DstvData object and can then turn that data into
 * a CAM Piece with profiles, holes, fittings and slot lines. Read fills mLines, and one shared
 * cursor, mCurrentLine, steps through them. The header pass reads fixed positions after the ST
 * line. Each block pass (BO, AK, IK, KO/PU, SL, SI, KA) first rewinds the cursor, finds its block
 * name, and parses data lines until the next block line. Process runs every pass and then maps the
 * data in a fixed order; ProcessAsDstvFile runs the passes, adds KA bends, and returns the raw
 * data instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using AC.DSTV;
using AC.StruCam;
using AC.StruCam.Utility;

namespace TALLENEX.DstvReader
{
    /// <summary>
    /// One instance holds one list of file lines and one DstvData target. Nothing is cleared
    /// between calls, so Read and the processing methods are meant to be called once each, in that
    /// order.
    /// </summary>
    public class Reader
    {
        /// <summary>
        /// Every parsing pass appends to this object. Holes, contours, marks, slot lines, stamps
        /// and bends are added to lists, so running a processing method twice on the same reader
        /// adds each entry a second time; header fields are simply overwritten.
        /// </summary>
        private DstvData mDSTVData;

        /// <summary>
        /// File lines with surrounding whitespace removed by Read. Every block search, line parser
        /// and header read indexes into this list through the shared cursor.
        /// </summary>
        private List<string> mLines;

        /// <summary>
        /// Shared cursor into mLines, moved by GetNextBlock, GetNextLineNumber and
        /// GetNextNonComment. Each block pass except the header pass resets it to 0 before
        /// searching, so no pass depends on where the previous one stopped.
        /// </summary>
        private int mCurrentLine;

        /// <summary>
        /// Read only by MapHoleDataToCam for square holes and zero-diameter slots. The Centre and
        /// Bottom cases shift positions; any other value leaves the positions as they were read
        /// from the file.
        /// </summary>
        private SquareHoleLocation mSquareLocation;

        private DstvVersion mVersion;

        /// <summary>
        /// The header opens at a line that equals this exactly. ProcessHeaderBlock and GetNextBlock
        /// compare case-sensitively, while ValidBlock upper-cases first, so a line "st" ends a data
        /// block but does not open a header.
        /// </summary>
        private const string STARTBLOCK = "ST";

        private const string BOBLOCK = "BO";

        private const string AKBLOCK = "AK";

        private const string IKBLOCK = "IK";

        private const string SIBLOCK = "SI";

        private const string KOBLOCK = "KO";

        /// <summary>
        /// A line starting with this pair is skipped by CommentLine inside blocks and by
        /// GetNextNonComment inside the header.
        /// </summary>
        private const string COMMENT = "**";

        /// <summary>
        /// Indexed character by character to build the face arrays {'o','u','v','h'}; only these
        /// four are tested as a leading face letter on hole, slot and stamp lines.
        /// </summary>
        private const string FACECODES = "ouvh";

        /// <summary>
        /// The parsers index this in the order 1, 0, 2, 3, which gives {' ', 'o', 's', 'u'}, so a
        /// space straight after the X value is also handed to the dimension reference converter.
        /// </summary>
        private const string DIMENSIONCODES = "o su";

        private const string HOLECODES = "hlms ";

        private const string SLOTCODES = "l";

        /// <summary>
        /// Pulls every number out of a data line. For example, "v 150.00s 40.5 -22 .5" yields
        /// "150.00", "40.5", "-22" and ".5". Letters and spaces are never part of a match, so the
        /// parsers use Index + Length of a match to find the code letter written directly after a
        /// number.
        /// </summary>
        private const string TOMATCH = @"(-?\d+\.?\d*|\.\d+)";

        /// <summary>
        /// The header ends with this many free text lines, stored in TextInformation[0] to [3].
        /// </summary>
        private const int NUMBEROFCOMMENTLINES = 4;

        private const int MINIMUMCONTOURPOINTS = 4;

        private const int MINIMUMKOPOINTS = 2;

        /// <summary>
        /// Maximum X and Y difference, in file units, for two neighbouring holes to be treated as
        /// one countersunk hole in TidyCounterSunkHoles.
        /// </summary>
        private const double TOLD1 = 0.1;

        /// <summary>
        /// Slot angles are held in degrees and pass through this factor before Sin and Cos; for
        /// example, 90 becomes π/2, so Cos is 0 and Sin is 1.
        /// </summary>
        private const double DEGTORAD = Math.PI / 180.0;


        public Reader()
        {
            // A fresh target, so DstvPiece returns a new object filled by this reader.
            this.mDSTVData = new DstvData();
            // Starts empty; Read appends to it.
            this.mLines = new List<string>();
            // The header pass starts from this position without resetting it.
            this.mCurrentLine = 0;
        }

        public Reader(DstvData dstvData)
        {
            // Results are written into the caller's object, which DstvPiece and ProcessAsDstvFile
            // then return.
            this.mDSTVData = dstvData;
            this.mLines = new List<string>();
            this.mCurrentLine = 0;
        }

        /// <summary>
        /// Wraps the same field that several methods also use directly as mCurrentLine; both refer
        /// to the one cursor.
        /// </summary>
        private int CurrentLineNumber
        {
            get { return this.mCurrentLine; }
            set { this.mCurrentLine = value; }
        }

        /// <summary>
        /// Must be set before Process, because hole mapping reads it.
        /// </summary>
        public SquareHoleLocation SquareLocation
        {
            get { return this.mSquareLocation; }
            set { this.mSquareLocation = value; }
        }

        public DstvVersion Version
        {
            get { return this.mVersion; }
            set { this.mVersion = value; }
        }

        /// <summary>
        /// Returns the object the passes fill, not a copy.
        /// </summary>
        public DstvData DstvPiece
        {
            get { return this.mDSTVData; }
        }

        /// <summary>Check whether or not the current line is a block line</summary>
        public static bool ValidBlock(string line)
        {
            // Decides whether a line ends the current data block. A line counts only if it is
            // exactly two characters after trimming and is either a known block name or a block
            // letter followed by a digit. Data lines such as "100.00" are never two characters
            // long, so they fail the length test.
            bool valid = false;

            // The length test also protects the Substring calls in the default branch, which read
            // positions 0 and 1.
            string switchString = line.Trim();
            if (switchString.Length == 2)
            {
                // Upper-casing makes "bo" and "BO" both valid here, unlike the exact match used by
                // GetNextBlock.
                switch (switchString.ToUpper())
                {
                    case STARTBLOCK:
                        valid = true;
                        break;

                    case "EN":
                        valid = true;
                        break;

                    case BOBLOCK:
                        valid = true;
                        break;

                    case SIBLOCK:
                        valid = true;
                        break;

                    case AKBLOCK:
                        valid = true;
                        break;

                    case IKBLOCK:
                        valid = true;
                        break;

                    case "PU":
                        valid = true;
                        break;

                    case KOBLOCK:
                        valid = true;
                        break;

                    case "SC":
                        valid = true;
                        break;

                    case "TO":
                        valid = true;
                        break;

                    case "UE":
                        valid = true;
                        break;

                    case "PR":
                        valid = true;
                        break;

                    case "KA":
                        valid = true;
                        break;

                    case "IN":
                        valid = true;
                        break;

                    case "SL":
                        valid = true;
                        break;

                    default:
                        // Handles letter-digit codes. "B1" and "a3" are valid because the second
                        // character parses as a digit and the upper-cased first one is listed.
                        // "X1" fails on the letter, and "12" fails because '1' is not a listed
                        // letter.
                        string secondChar = switchString.Substring(1, 1);
                        bool numberCheck = int.TryParse(secondChar
                            , NumberStyles.Any
                            , CultureInfo.InvariantCulture
                            , out int number);

                        if (numberCheck)
                        {
                            string firstChar = switchString.Substring(0, 1).ToUpper();
                            switch (firstChar)
                            {
                                case "E":
                                    valid = true;
                                    break;

                                case "B":
                                    valid = true;
                                    break;

                                case "S":
                                    valid = true;
                                    break;

                                case "A":
                                    valid = true;
                                    break;

                                case "I":
                                    valid = true;
                                    break;

                                case "P":
                                    valid = true;
                                    break;

                                case "K":
                                    valid = true;
                                    break;
                            }
                        }

                        break;
                }
            }

            return valid;
        }

        // reads entire file into strings ready for processing
        public void Read(string fileName)
        {
            // Appends the file's lines to whatever is already in mLines, so a second Read places
            // the second file after the first. Leading spaces are trimmed off, which lets the
            // parsers test the first character for a face letter.
            using (var sr = new StreamReader(fileName))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    this.mLines.Add(line.Trim());
                }
            }
        }

        /// <summary>Process method for DSTV rogrammes</summary>
        /// <returns>Piece class</returns>
        public Piece Process()
        {
            // Full import. Parsing runs first and fills mDSTVData; MapToCam then reads only that
            // data, never the raw lines.
            var newPiece = new Piece();

            ProcessHeaderBlock(this.mDSTVData.Header);
            ProcessBoBlocks(this.mDSTVData);
            // External contours are parsed before internal ones. Both passes scan the whole file,
            // each for its own block name.
            ProcessContourBlocks(this.mDSTVData, DstvContour.ContourType.EXTERNAL);
            ProcessContourBlocks(this.mDSTVData, DstvContour.ContourType.INTERNAL);
            ProcessScribeBlock(this.mDSTVData);
            ProcessSLBlock(this.mDSTVData);
            ProcessSIBlocks(this.mDSTVData);
            // Mapping needs every list filled, so it comes after all parsing passes.
            MapToCam(this.mDSTVData, newPiece);
            newPiece.ProcessInternalContours();

            return newPiece;
        }

        /// <summary>Process method for DSTV rogrammes</summary>
        /// <returns>DstvData Class</returns>
        public DstvData ProcessAsDstvFile()
        {
            // Same passes as Process plus the KA bend lines, with no mapping; the filled DstvData
            // is returned as is.
            ProcessHeaderBlock(this.mDSTVData.Header);
            ProcessBoBlocks(this.mDSTVData);
            ProcessContourBlocks(this.mDSTVData, DstvContour.ContourType.EXTERNAL);
            ProcessContourBlocks(this.mDSTVData, DstvContour.ContourType.INTERNAL);
            ProcessScribeBlock(this.mDSTVData);
            ProcessSLBlock(this.mDSTVData);
            ProcessSIBlocks(this.mDSTVData);
            ProcessKABlocks(this.mDSTVData);
            return this.mDSTVData;
        }

        /// <summary>Processes all SI blocks</summary>
        private void ProcessSIBlocks(DstvData dstvData)
        {
            // Rewinds so SI blocks anywhere in the file are found, whatever the earlier passes
            // left in the cursor.
            CurrentLineNumber = 0;
            bool blocksFound = GetNextBlock(SIBLOCK);
            while (blocksFound)
            {
                // GetNextBlock succeeds only below the last line, so this first step onto the
                // block's first data line always has a line to move to.
                bool bLine = GetNextLineNumber();
                if (bLine)
                {
                    string currentLine = this.mLines[CurrentLineNumber];
                    bool validBlock = ValidBlock(currentLine);
                    // Consumes data lines until the next block line, such as EN or another block
                    // name, or until the file ends.
                    while (!validBlock && bLine != false)
                    {
                        bool isComment = CommentLine(currentLine);
                        if (!isComment && !string.IsNullOrEmpty(currentLine))
                        {
                            var stamp = new DstvStamp();
                            // Each non-comment, non-empty line becomes one stamp. A line that
                            // fails ends the whole pass: later SI lines and blocks are not read,
                            // and stamps already added stay in StampLists.
                            bool validLine = ProcessSILine(currentLine, stamp);
                            if (validLine) dstvData.StampLists.Add(stamp);
                            else { return; }
                        }

                        bLine = GetNextLineNumber();
                        // When GetNextLineNumber fails on the last line, the cursor does not move
                        // and this re-reads that same line; the loop then ends on bLine.
                        currentLine = this.mLines[CurrentLineNumber];
                        validBlock = ValidBlock(currentLine);
                    }

                    if (!bLine)
                    {
                        blocksFound = false;
                    }
                    else
                    {
                        // The cursor rests on the block line that ended the data. If that line is
                        // itself "SI", GetNextBlock matches it at once without advancing.
                        blocksFound = GetNextBlock(SIBLOCK);
                    }
                }
            }
        }

        /// <summary>Processes all slot lines</summary>
        private void ProcessSLBlock(DstvData dstvData)
        {
            // Rewinds for the same reason as the other passes; SL blocks are matched exactly as
            // "SL".
            CurrentLineNumber = 0;
            const string FINDBLOCK = "SL";
            bool blocksFound = GetNextBlock(FINDBLOCK);
            while (blocksFound)
            {
                bool bLine = GetNextLineNumber();
                if (bLine)
                {
                    string currentLine = this.mLines[CurrentLineNumber];
                    bool validBlock = ValidBlock(currentLine);
                    bool firstLine = true;
                    // Each SL block becomes one polyline of cut points.
                    DstvSLPolyLine dstvSLPolyLine = new DstvSLPolyLine();
                    Face face1 = Face.UNKNOWN;
                    while (!validBlock && bLine != false)
                    {
                        bool isComment = CommentLine(currentLine);
                        if (!isComment && !string.IsNullOrEmpty(currentLine))
                        {
                            var slotPoint = new DstvSLPoint();
                            bool validLine = ProcessSLLine(currentLine, slotPoint);
                            // A bad line abandons this polyline without storing it; the search for
                            // the next SL block resumes from the failing line.
                            if (!validLine) { break; }
                            else
                            {
                                dstvSLPolyLine.CutPoint.Add(slotPoint);
                                if (firstLine)
                                {
                                    // The first point's face becomes the face of the whole
                                    // polyline. Later points are overwritten with it, whatever
                                    // letter their own lines carried.
                                    face1 = slotPoint.Face;
                                    firstLine = false;
                                }
                                else
                                {
                                    slotPoint.Face = face1;
                                }
                            }
                        }

                        bLine = GetNextLineNumber();
                        currentLine = this.mLines[CurrentLineNumber];
                        validBlock = ValidBlock(currentLine);
                        // The polyline is stored only when a block line follows its data. If the
                        // file ends first, the collected points are not added.
                        if (validBlock)
                        {
                            dstvSLPolyLine.Face = face1;
                            dstvData.SlotLines.Add(dstvSLPolyLine);
                        }
                    }

                    if (!bLine)
                    {
                        blocksFound = false;
                    }
                    else
                    {
                        blocksFound = GetNextBlock(FINDBLOCK);
                    }
                }
            }
        }

        /// <summary>Processes all KA blocks</summary>
        private void ProcessKABlocks(DstvData dstvData)
        {
            // Same block loop as the SI pass, applied to KA bend lines.
            CurrentLineNumber = 0;
            bool blocksFound = GetNextBlock("KA");
            while (blocksFound)
            {
                bool bLine = GetNextLineNumber();
                if (bLine)
                {
                    string currentLine = this.mLines[CurrentLineNumber];
                    bool validBlock = ValidBlock(currentLine);
                    while (!validBlock && bLine != false)
                    {
                        bool isComment = CommentLine(currentLine);
                        if (!isComment && !string.IsNullOrEmpty(currentLine))
                        {
                            var bend = new DstvBend();
                            // One bend per data line. A failing line ends the pass, and bends
                            // already read stay in BendLines.
                            bool validLine = ProcessKALine(currentLine, bend);
                            if (validLine) dstvData.BendLines.Add(bend);
                            else { return; }
                        }

                        bLine = GetNextLineNumber();
                        currentLine = this.mLines[CurrentLineNumber];
                        validBlock = ValidBlock(currentLine);
                    }

                    if (!bLine)
                    {
                        blocksFound = false;
                    }
                    else
                    {
                        blocksFound = GetNextBlock("KA");
                    }
                }
            }
        }

        private bool ProcessKALine(string currentLine, DstvBend bend)
        {
            // Expects at least five numbers: X and Y of the bend axis start, X and Y of its end,
            // then the bend angle. For example, "0.00 50.00 1000.00 50.00 90.00 10.00" sets an
            // axis from (0,50) to (1000,50), an angle of 90 and a radius of 10.
            string trimmed = currentLine.Trim();
            MatchCollection valuesCollection =
                Regex.Matches(trimmed, TOMATCH);
            for (var x = 0; x < valuesCollection.Count; x++)
            {
                bool checkDouble = double.TryParse(valuesCollection[x].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out double dblvalue);
                if (!checkDouble)
                {
                    Console.WriteLine("Problem reading double , element %i\n", x);
                    mDSTVData = null;
                    return false;
                }
            }

            // check for correct number of values.
            if (valuesCollection.Count >= 5)
            {
                // Fewer than five numbers rejects the line. The radius is read only when there are
                // exactly six numbers, so seven or more leave BendRadius as constructed.
                bend.XBendAxisStart = Convert.ToDouble(valuesCollection[0].Value, CultureInfo.InvariantCulture);
                bend.YBendAxisStart = Convert.ToDouble(valuesCollection[1].Value, CultureInfo.InvariantCulture);
                bend.XBendAxisEnd = Convert.ToDouble(valuesCollection[2].Value, CultureInfo.InvariantCulture);
                bend.YBendAxisEnd = Convert.ToDouble(valuesCollection[3].Value, CultureInfo.InvariantCulture);
                bend.BendAngle = Convert.ToDouble(valuesCollection[4].Value, CultureInfo.InvariantCulture);
                if (valuesCollection.Count == 6)
                {
                    bend.BendRadius = Convert.ToDouble(valuesCollection[5].Value, CultureInfo.InvariantCulture);
                }
            }
            else
            {
                Console.WriteLine("Invalid number of doubles for Hole line expected 2,4, or 7 rad %i\n", valuesCollection.Count);
                bend = null;
                return false;
            }

            return true;
        }

        private bool ProcessSLLine(string currentLine, DstvSLPoint slotPoint)
        {
            // Reads one slot cut point. For example, "v 120.00s 40.00z 5.00" gives face v, X 120
            // with the 's' reference, Y 40 with the 'z' power code, and a radius of 5.
            string trimmed = currentLine.Trim();

            // need tp double check the face char first as it could be part of 2306 dimension code
            // which could lead to it thinking thet face is unknown when it is actually right
            char[] faceCodes = new[] { FACECODES[0], FACECODES[1], FACECODES[2], FACECODES[3] };
            // Includes the space, so "120.00 40.00" also passes ' ' to the dimension reference
            // converter.
            char[] dimCodes = new[] { DIMENSIONCODES[1], DIMENSIONCODES[0], DIMENSIONCODES[2], DIMENSIONCODES[3] };
            char[] powerCodes = new[] { 'z' };
            // Only a leading o, u, v or h sets the face. Any other first character leaves Face as
            // DstvSLPoint constructed it.
            if (currentLine.IndexOfAny(faceCodes) == 0)
            {
                bool validFaceCodeCheck = Utility.ConvertFaceToDSTVFace(currentLine[0], out Face faceCheck);
                if (validFaceCodeCheck) { slotPoint.Face = faceCheck; }
            }

            // The face letter is not numeric, so the first match is always the X value.
            MatchCollection valuesCollection =
                Regex.Matches(trimmed, TOMATCH);
            for (var x = 0; x < valuesCollection.Count; x++)
            {
                bool checkDouble = double.TryParse(valuesCollection[x].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out double dblvalue);
                if (!checkDouble)
                {
                    Console.WriteLine("Problem reading double , element %i\n", x);
                    mDSTVData = null;
                    return false;
                }
            }

            // check for correct number of values.
            if (valuesCollection.Count >= 2)
            {
                // The lines were trimmed by Read, so trimmed and currentLine hold the same
                // characters, and indexes from the matches apply to both.
                slotPoint.X = Convert.ToDouble(valuesCollection[0].Value, CultureInfo.InvariantCulture);
                // lastIndex points at the character just after X. When X ends the string,
                // Substring returns "" and IndexOfAny returns -1, so no code is read.
                int lastIndex = valuesCollection[0].Index + valuesCollection[0].Length;
                if (trimmed.Substring(lastIndex).IndexOfAny(dimCodes) == 0)
                {
                    bool validDimCheck = DstvUtility.ConvertReferenceCodeToDimensionalReference(trimmed[lastIndex], out DimensionReference dimRef);
                    if (validDimCheck) { slotPoint.DimensionReference = dimRef; }
                }

                slotPoint.Y = Convert.ToDouble(valuesCollection[1].Value, CultureInfo.InvariantCulture);
                lastIndex = valuesCollection[1].Index + valuesCollection[1].Length;
                // A 'z' written directly after Y, as in "40.00z", sets the power code. A space or
                // nothing there leaves Power as constructed.
                if (trimmed.Substring(lastIndex).IndexOfAny(powerCodes) == 0)
                {
                    DstvUtility.ConvertPowerCodeCharToPowerCode(trimmed[lastIndex], out DstvUtility.SLPowerCode powerCode);
                    slotPoint.Power = powerCode;
                }

                // A radius is taken only when there are exactly three numbers.
                if (valuesCollection.Count == 3)
                {
                    slotPoint.Radius = Convert.ToDouble(valuesCollection[2].Value, CultureInfo.InvariantCulture);
                }
            }
            else
            {
                Console.WriteLine("Invalid number of doubles for Hole line expected 2,4, or 7 rad %i\n", valuesCollection.Count);
                slotPoint = null;
                return false;
            }

            return true;
        }

        /// <summary>Processes all ku blocks</summary>
        private void ProcessScribeBlock(DstvData dstvData)
        {
            // KO and PU blocks are both read as scribe contours, one contour per block.
            CurrentLineNumber = 0;
            var blocksToFind = new List<string> {KOBLOCK, "PU"};
            // Uses the list overload of GetNextBlock, which stops on whichever of the two names
            // comes first.
            bool blocksFound = GetNextBlock(blocksToFind);
            while (blocksFound)
            {
                bool bLine = GetNextLineNumber();
                if (bLine)
                {
                    string currentLine = this.mLines[CurrentLineNumber];
                    bool validBlock = ValidBlock(currentLine);
                    bool firstLine = true;
                    var markContour = new DstvScribeContour();
                    Face face1 = Face.UNKNOWN;
                    while (!validBlock && bLine != false)
                    {
                        bool isComment = CommentLine(currentLine);
                        if (!isComment && !string.IsNullOrEmpty(currentLine))
                        {
                            var markPoint = new DstvScribePoint();
                            // A bad line drops the contour being built; the block search resumes
                            // from that line.
                            bool validLine = ProcessKOLine(currentLine, markPoint);
                            if (!validLine) { break; }
                            else
                            {
                                markContour.MarkPoint.Add(markPoint);
                                if (firstLine)
                                {
                                    // As with slot lines, the first mark point's face is imposed
                                    // on every later point and on the contour.
                                    face1 = markPoint.Face;
                                    firstLine = false;
                                }
                                else
                                {
                                    markPoint.Face = face1;
                                }
                            }
                        }

                        bLine = GetNextLineNumber();
                        currentLine = this.mLines[CurrentLineNumber];
                        validBlock = ValidBlock(currentLine);
                        // The contour is added to MarkContours only when a block line closes it.
                        if (validBlock)
                        {
                            markContour.Face = face1;
                            dstvData.MarkContours.Add(markContour);
                        }
                    }

                    if (!bLine)
                    {
                        blocksFound = false;
                    }
                    else
                    {
                        blocksFound = GetNextBlock(blocksToFind);
                    }
                }
            }
        }

        // find one of ik, or ak blocks and read internal, or external contours
        // should find first reaference to ik or ak then read to an end block
        private void ProcessContourBlocks(DstvData dstvData, DstvContour.ContourType contourType)
        {
            // One pass reads either AK or IK blocks, chosen by contourType. Any other type returns
            // before the cursor is used.
            CurrentLineNumber = 0;
            string blockString = string.Empty;
            switch (contourType)
            {
                case DstvContour.ContourType.INTERNAL:
                    blockString = IKBLOCK;
                    break;

                case DstvContour.ContourType.EXTERNAL:
                    blockString = AKBLOCK;
                    break;

                default:
                    return;
            }

            // Each AK or IK block becomes one DstvContour whose points keep file order.
            bool blocksFound = GetNextBlock(blockString);
            while (blocksFound)
            {
                bool bLine = GetNextLineNumber();
                if (bLine)
                {
                    string currentLine = this.mLines[CurrentLineNumber];
                    bool validBlock = ValidBlock(currentLine);
                    bool firstLine = true;
                    var contour = new DstvContour();
                    while (!validBlock && bLine != false)
                    {
                        bool isComment = CommentLine(currentLine);
                        if (!isComment && !string.IsNullOrEmpty(currentLine))
                        {
                            var contourPoint = new DstvContourPoint();
                            // A line that fails ends the whole pass for this contour type. The
                            // contour being built is dropped, and later blocks of the same type
                            // are not read.
                            bool validLine = ProcessContourLine(currentLine, contourPoint);
                            if (validLine)
                            {
                                contour.ContourPoints.Add(contourPoint);
                                if (firstLine)
                                {
                                    // The contour face comes from the first point only. Later
                                    // points keep their own face, which ProcessContourToCam
                                    // ignores in favour of the contour face.
                                    contour.Face = contourPoint.Face;
                                    firstLine = false;
                                }
                            }
                            else { return; }
                        }

                        bLine = GetNextLineNumber();
                        currentLine = this.mLines[CurrentLineNumber];
                        validBlock = ValidBlock(currentLine);
                        // The contour is stored only when a block line such as EN follows it, and
                        // it is filed by the type this pass was called with.
                        if (validBlock)
                        {
                            contour.TypeOfContour = contourType;
                            if (contourType == DstvContour.ContourType.EXTERNAL)
                            {
                                dstvData.ExternalContours.Add(contour);
                            }
                            else if (contourType == DstvContour.ContourType.INTERNAL)
                            {
                                dstvData.InternalContours.Add(contour);
                            }
                        }
                    }

                    if (!bLine)
                    {
                        blocksFound = false;
                    }
                    else
                    {
                        blocksFound = GetNextBlock(blockString);
                    }
                }
            }
        }

        private void MapHeaderDataToCam(DstvData currentData, Piece currentPiece)
        {
            // Order identification is copied into both OrderIdentification and Contract.
            currentPiece.OrderIdentification = currentData.Header.OrderIdentification;

            // map Strucam identification fields from Dstv Header
            currentPiece.Contract = currentData.Header.OrderIdentification;

            // Drawing identification also becomes the piece Mark.
            currentPiece.DrawingIdentification = currentData.Header.DrawingIdentification;
            currentPiece.Mark = currentData.Header.DrawingIdentification;
            currentPiece.PhaseIdentification = currentData.Header.PhaseIdentification;
            currentPiece.PieceIdentification = currentData.Header.PieceIdentification;
            currentPiece.Grade = currentData.Header.SteelQuality;
            currentPiece.Quantity = currentData.Header.Quantity;
            currentPiece.Length = currentData.Header.Length;

            // set shape, and create a new section
            string shape;
            // The header shape enum is turned into the shape string used for the section.
            DstvUtility.ConvertDstvShapeToShape(currentData.Header.Shape, out shape);

            // The header profile name becomes the section's stock size.
            var newSection = new Section(shape)
            {
                StockSize = currentData.Header.ProfileName
            };

            // note tee holds flange width at 3rd parameter, but universal columns, and beams hold
            // flange width at 2nd parameter for some reason
            if (currentData.Header.Shape == DstvUtility.Shape.TEE)
            {
                // Tee parameter order: flange width, height, web thickness, flange thickness.
                newSection.Parameters.Add(currentData.Header.FlangeWidth);
                newSection.Parameters.Add(currentData.Header.ProfileHeight);
                newSection.Parameters.Add(currentData.Header.WebThickness);
                newSection.Parameters.Add(currentData.Header.FlangeThickness);
            }
            else
            {
                // Other shapes: height, flange width, flange thickness, web thickness.
                newSection.Parameters.Add(currentData.Header.ProfileHeight);
                newSection.Parameters.Add(currentData.Header.FlangeWidth);
                newSection.Parameters.Add(currentData.Header.FlangeThickness);
                newSection.Parameters.Add(currentData.Header.WebThickness);
            }

            // Root radius is always the fifth parameter, so every section gets five parameters.
            newSection.Parameters.Add(currentData.Header.RootRadius);

            // ensure piece has a section
            currentPiece.Section = newSection;
            // The shape string is assigned again after the section is attached to the piece.
            currentPiece.Section.Shape = shape;
            // Weight per metre and painting surface from the header become the piece Weight and
            // Area.
            currentPiece.Weight = currentData.Header.WeightPerMetre;
            currentPiece.Area = currentData.Header.PaintingSurface;

            //
            // map mitres, note that DSTV mitres have a -ve cam equivalent, so for a 90 degree mitre
            // in Dstv, webStartMitre = -90.0 , but should be mapped to +90.0
            //
            ConvertMitres(currentData, currentPiece);
        }

        /// <summary>
        /// converts Dstv mitre values to cam equivalents
        /// </summary>
        private static void ConvertMitres(DstvData currentData, Piece currentPiece)
        {
            // Header mitres are converted by shape and appended as start then end for web and
            // flange. For ordinary shapes, web mitres change sign and flange mitres do not, so a
            // web start mitre of -45 becomes 45.
            if (currentData.Header.Shape == DstvUtility.Shape.TEE)
            {
                // for tees, flange mitres are actually web mitres and vice versa
                currentPiece.WebMitres.Add(currentData.Header.FlangeStartMitre);
                currentPiece.WebMitres.Add(currentData.Header.FlangeEndMitre);
                currentPiece.FlangeMitres.Add(-currentData.Header.WebStartMitre);
                currentPiece.FlangeMitres.Add(-currentData.Header.WebEndMitre);
            }
            else if (currentData.Header.Shape == DstvUtility.Shape.PSQUARE)
            {
                // PSQUARE flips every sign and adds the flange end mitre before the flange start
                // mitre.
                currentPiece.WebMitres.Add(-currentData.Header.WebStartMitre);
                currentPiece.WebMitres.Add(-currentData.Header.WebEndMitre);
                currentPiece.FlangeMitres.Add(-currentData.Header.FlangeEndMitre);
                currentPiece.FlangeMitres.Add(-currentData.Header.FlangeStartMitre);
            }
            else
            {
                // All other shapes: web mitres negated, flange mitres unchanged.
                currentPiece.WebMitres.Add(-currentData.Header.WebStartMitre);
                currentPiece.WebMitres.Add(-currentData.Header.WebEndMitre);
                currentPiece.FlangeMitres.Add(currentData.Header.FlangeStartMitre);
                currentPiece.FlangeMitres.Add(currentData.Header.FlangeEndMitre);
            }
        }

        /// <summary> Reads all Header Information from a DSTV file</summary>
        private void ProcessBoBlocks(DstvData data)
        {
            // start at the begining of the imported strings
            CurrentLineNumber = 0;
            // nextLine is false on entry and is reset to false after each block, so every data
            // line here gets its own new DstvHole.
            bool nextLine = false;
            bool blocksFound = GetNextBlock(BOBLOCK);
            while (blocksFound)
            {
                bool bLine = GetNextLineNumber();
                if (bLine)
                {
                    string currentLine = this.mLines[CurrentLineNumber];
                    bool validBlock = ValidBlock(currentLine);
                    // Holds the hole object for the current line.
                    DstvHole prevHole = null;
                    while (!validBlock && bLine != false)
                    {
                        bool isComment = CommentLine(currentLine);
                        if (!isComment && !string.IsNullOrEmpty(currentLine))
                        {
                            if (!nextLine) { prevHole = new DstvHole(); }

                            // Unlike the SI, KA and contour passes, a bad hole line is just
                            // skipped, and parsing carries on with the next line.
                            bool validLine = ProcessHoleLine(currentLine, prevHole);
                            if (validLine) { data.Holes.Add(prevHole); }
                        }

                        bLine = GetNextLineNumber();
                        currentLine = this.mLines[CurrentLineNumber];
                        validBlock = ValidBlock(currentLine);
                    }

                    if (!bLine)
                    {
                        blocksFound = false;
                    }
                    else
                    {
                        blocksFound = GetNextBlock(BOBLOCK);
                        nextLine = false;
                    }
                }
            }

            // Runs once after all BO blocks, because a countersink and its round hole may sit on
            // neighbouring lines.
            TidyCounterSunkHoles(data.Holes);
        }

        /// <summary>Tidy up two line holes to create a single instance</summary>
        private void TidyCounterSunkHoles(IList<DstvHole> holes)
        {
            // Merges two-line countersinks. When neighbouring holes share a position within TOLD1
            // and one is COUNTER while the other is ROUND, the round hole's diameter is copied
            // into the countersink and the round hole is marked for removal.
            var removeList = new List<int>();
            for (var x = 0; x < holes.Count - 1; x++)
            {
                // Only adjacent entries are compared, so the two lines must follow each other in
                // the hole list.
                if (Math.Abs(holes[x].X - holes[x + 1].X) < TOLD1
                    && Math.Abs(holes[x].Y - holes[x + 1].Y) < TOLD1
                )
                {
                    if (holes[x].TypeOfHole == DstvHole.HoleType.COUNTER
                        && holes[x + 1].TypeOfHole == DstvHole.HoleType.ROUND)
                    {
                        // For example, COUNTER at (100,50) then ROUND at (100.05,50) with diameter
                        // 18: the countersink takes diameter 18 and index x+1 is queued.
                        holes[x].Diameter = holes[x + 1].Diameter;
                        removeList.Add(x + 1);
                    }
                    else if (holes[x].TypeOfHole == DstvHole.HoleType.ROUND
                             && holes[x + 1].TypeOfHole == DstvHole.HoleType.COUNTER)
                    {
                        // The reversed order, ROUND then COUNTER, keeps the countersink entry as
                        // well and queues the earlier round hole.
                        holes[x + 1].Diameter = holes[x].Diameter;
                        removeList.Add(x);
                    }
                }
            }

            // Removes from the highest queued index down, so each RemoveAt leaves the lower queued
            // indexes pointing at the same holes.
            for (int x = removeList.Count - 1; x >= 0; x--)
            {
                holes.RemoveAt(removeList[x]);
            }
        }

        /// <summary> will return a hole object from a line from DSTV file</summary>
        private bool ProcessHoleLine(string currentLine, DstvHole hole)
        {
            // Reads one hole line. For example, "v 150.00u 40.00 22.00 0.00l 50.00 0.00 0.00"
            // gives X 150 with reference u, Y 40, diameter 22, depth 0, slot width 50, height 0
            // and angle 0, and the 'l' after the depth marks it as a slot.
            string trimmed = currentLine.Trim();

            // need tp double check the face char first as it could be part of 2306 dimension code
            // which could lead to it thinking thet face is unknown when it is actually right
            char[] faceCodes = new[] { FACECODES[0], FACECODES[1], FACECODES[2], FACECODES[3] };
            char[] dimCodes = new[] { DIMENSIONCODES[1], DIMENSIONCODES[0], DIMENSIONCODES[2], DIMENSIONCODES[3] };
            // Hole type letters are looked for directly after the Y value.
            char[] holeCodes = new[] { 'g', 'l', 'm', 's' };
            // Only a leading o, u, v or h sets the face; otherwise Face stays as constructed.
            if (currentLine.IndexOfAny(faceCodes) == 0)
            {
                bool validFaceCodeCheck = Utility.ConvertFaceToDSTVFace(currentLine[0], out Face faceCheck);
                if (validFaceCodeCheck) { hole.Face = faceCheck; }
            }

            MatchCollection valuesCollection =
                Regex.Matches(trimmed, TOMATCH);
            for (var x = 0; x < valuesCollection.Count; x++)
            {
                bool checkDouble = double.TryParse(valuesCollection[x].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out double dblvalue);
                if (!checkDouble)
                {
                    Console.WriteLine("Problem reading double , element %i\n", x);
                    mDSTVData = null;
                    return false;
                }
            }

            // check for correct number of values.
            if (valuesCollection.Count >= 3)
            {
                // At least three numbers are needed: X, Y and a diameter.
                hole.X = Convert.ToDouble(valuesCollection[0].Value, CultureInfo.InvariantCulture);
                int lastIndex = valuesCollection[0].Index + valuesCollection[0].Length;
                if (trimmed.Substring(lastIndex).IndexOfAny(dimCodes) == 0)
                {
                    bool validDimCheck = DstvUtility.ConvertReferenceCodeToDimensionalReference(trimmed[lastIndex], out DimensionReference dimRef);
                    if (validDimCheck) { hole.DimensionReference = dimRef; }
                }

                hole.Y = Convert.ToDouble(valuesCollection[1].Value, CultureInfo.InvariantCulture);
                lastIndex = valuesCollection[1].Index + valuesCollection[1].Length;
                // A g, l, m or s written directly after Y, as in "50.00m", picks the hole type.
                // Without one, TypeOfHole keeps its constructed value.
                if (trimmed.Substring(lastIndex).IndexOfAny(holeCodes) == 0)
                {
                    bool holeCheck = DstvUtility.ConvertHoleCodeToHoleType(trimmed[lastIndex], out DstvHole.HoleType holeType);
                    if (holeCheck) { hole.TypeOfHole = holeType; }
                }

                // The third number means head diameter for a countersink and hole diameter for
                // every other type; TidyCounterSunkHoles later supplies a countersink's diameter
                // from its paired round line.
                if (hole.TypeOfHole == DstvHole.HoleType.COUNTER) { hole.HeadDiameter = Convert.ToDouble(valuesCollection[2].Value, CultureInfo.InvariantCulture); }
                else { hole.Diameter = Convert.ToDouble(valuesCollection[2].Value, CultureInfo.InvariantCulture); }

                // A fourth number is the depth, and the slot group is read only when there are
                // exactly seven numbers.
                if (valuesCollection.Count >= 4)
                {
                    hole.Depth = Convert.ToDouble(valuesCollection[3].Value, CultureInfo.InvariantCulture);
                    if (valuesCollection.Count == 7)
                    {
                        // lastIndex now points just past the depth, where an 'l' marks a slot.
                        lastIndex = valuesCollection[3].Index + valuesCollection[3].Length;
                        hole.SlotWidth = Convert.ToDouble(valuesCollection[4].Value, CultureInfo.InvariantCulture);
                        hole.SlotHeight = Convert.ToDouble(valuesCollection[5].Value, CultureInfo.InvariantCulture);
                        // For a countersink, the seventh number is its sink angle; otherwise it is
                        // the slot angle.
                        if (hole.TypeOfHole == DstvHole.HoleType.COUNTER)
                        {
                            hole.CounterSunkAngle = Convert.ToDouble(valuesCollection[6].Value, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            hole.Angle = Convert.ToDouble(valuesCollection[6].Value, CultureInfo.InvariantCulture);
                        }

                        // A slot is stored as a ROUND hole with IsASlot set, and MapHoleDataToCam
                        // turns it into a slot pair.
                        if (trimmed[lastIndex] == 'l')
                        {
                            hole.IsASlot = true;
                            hole.TypeOfHole = DstvHole.HoleType.ROUND;
                        }
                    }
                    else if (hole.TypeOfHole != DstvHole.HoleType.COUNTER && Math.Abs(hole.Depth) > 0.01)
                    {
                        // A non-countersink line with four to six numbers and a depth above 0.01
                        // in size becomes a BUTTON, so "100.00 50.00 20.00 5.00" is a button
                        // unless a type letter made it a countersink.
                        hole.TypeOfHole = DstvHole.HoleType.BUTTON;
                    }
                }
            }
            else
            {
                Console.WriteLine("Invalid number of doubles for Hole line expected 2,4, or 7 rad %i\n", valuesCollection.Count);
                hole = null;
                return false;
            }

            return true;
        }

        /// <summary> will return a stamp object from a line from DSTV file</summary>
        private bool ProcessSILine(string currentLine, DstvStamp stamp)
        {
            // Reads a stamp line. For example, "v 200.00o 30.00 0.00 10.00 A12" gives X 200 with
            // reference o, Y 30, angle 0, height 10 and text "A12".
            string trimmed = currentLine.Trim();

            // need tp double check the face char first as it could be part of 2306 dimension code
            // which could lead to it thinking thet face is unknown when it is actually right
            char[] faceCodes = new[] { FACECODES[0], FACECODES[1], FACECODES[2], FACECODES[3] };
            char[] dimCodes = new[] { DIMENSIONCODES[1], DIMENSIONCODES[0], DIMENSIONCODES[2], DIMENSIONCODES[3] };
            if (currentLine.IndexOfAny(faceCodes) == 0)
            {
                bool validFaceCodeCheck = Utility.ConvertFaceToDSTVFace(currentLine[0], out Face faceCheck);
                if (validFaceCodeCheck) { stamp.Face = faceCheck; }
            }

            MatchCollection valuesCollection =
                Regex.Matches(trimmed, TOMATCH);
            for (var x = 0; x < valuesCollection.Count; x++)
            {
                bool checkDouble = double.TryParse(valuesCollection[x].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out _);
                if (!checkDouble)
                {
                    Console.WriteLine("Problem reading double , element %i\n", x);
                    mDSTVData = null;
                    return false;
                }
            }

            // check for correct number of values.
            if (valuesCollection.Count >= 4)
            {
                // At least four numbers are needed: X, Y, text angle and text height.
                stamp.X = Convert.ToDouble(valuesCollection[0].Value, CultureInfo.InvariantCulture);
                int lastIndex = valuesCollection[0].Index + valuesCollection[0].Length;
                if (trimmed.Substring(lastIndex).IndexOfAny(dimCodes) == 0)
                {
                    bool validDimCheck = DstvUtility.ConvertReferenceCodeToDimensionalReference(trimmed[lastIndex], out DimensionReference dimRef);
                    if (validDimCheck) { stamp.DimensionReference = dimRef; }
                }

                // No code letter is read after Y on stamp lines.
                stamp.Y = Convert.ToDouble(valuesCollection[1].Value, CultureInfo.InvariantCulture);

                stamp.TextAngle = Convert.ToDouble(valuesCollection[2].Value, CultureInfo.InvariantCulture);
                stamp.TextHeight = Convert.ToDouble(valuesCollection[3].Value, CultureInfo.InvariantCulture);
                // The text is everything after the fourth number. Digits inside the text, such as
                // the 12 in "A12", are extra regex matches, but they never reach the numeric
                // fields.
                int textIndex = valuesCollection[3].Index + valuesCollection[3].Length;
                stamp.Text = trimmed.Substring(textIndex).Trim();
            }
            else
            {
                Console.WriteLine("Invalid number of doubles for Hole line expected 2,4, or 7 rad %i\n", valuesCollection.Count);
                stamp = null;
                return false;
            }

            return true;
        }

        /// <summary>Will return a contour object from a contour line from a DSTV file</summary>
        private bool ProcessContourLine(string currentLine, DstvContourPoint contourPoint)
        {
            // Reads one AK or IK contour point, and every code character is mandatory here. For
            // example, in "o 0.00u 0.00 0.00", 'o' is the face, 'u' follows X as the reference,
            // and the space after the second 0.00 is passed as the notch code.
            bool retVal = true;
            double dblvalue;
            string trimmed = currentLine.Trim();
            MatchCollection valuesCollection =
                Regex.Matches(trimmed, TOMATCH);
            for (var x = 0; x < valuesCollection.Count; x++)
            {
                bool checkDouble = double.TryParse(valuesCollection[x].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out dblvalue);
                if (!checkDouble)
                {
                    Console.WriteLine("Problem reading double , element %i\n", x);
                    return false;
                }
            }

            // check for correct number of values.
            if (valuesCollection.Count == 3 || valuesCollection.Count == 5 || valuesCollection.Count == 7)
            {
                // Only 3, 5 or 7 numbers are accepted: X, Y and radius, then one or two weld prep
                // pairs.
                bool validCode;
                // A leading letter must be a valid face or the line fails. A line starting with a
                // digit or sign gets Face.UNKNOWN.
                if (char.IsLetter(trimmed[0]))
                {
                    validCode = Utility.ConvertFaceToDSTVFace(trimmed[0], out Face dstvFace);
                    if (validCode) { contourPoint.Face = dstvFace; }
                    else
                    {
                        Console.WriteLine("Face code is not valid");
                        contourPoint = null;
                        return false;
                    }
                }
                else { contourPoint.Face = Face.UNKNOWN; }

                contourPoint.X = Convert.ToDouble(valuesCollection[0].Value, CultureInfo.InvariantCulture);
                int lastIndex = valuesCollection[0].Index + valuesCollection[0].Length;
                // Unlike the hole and slot parsers, there is no IndexOfAny check: whatever
                // character directly follows X must convert to a dimension reference, or the line
                // is rejected.
                validCode = DstvUtility.ConvertReferenceCodeToDimensionalReference(trimmed[lastIndex], out DimensionReference dimRef);
                if (validCode) { contourPoint.DimensionReference = dimRef; }
                else
                {
                    Console.WriteLine("Dimension code is not valid");
                    contourPoint = null;
                    return false;
                }

                contourPoint.Y = Convert.ToDouble(valuesCollection[1].Value, CultureInfo.InvariantCulture);
                lastIndex = valuesCollection[1].Index + valuesCollection[1].Length;
                // The character directly after Y, which may be a space, must be accepted by
                // ConvertNotch, or the line is rejected.
                validCode = DstvUtility.ConvertNotch(trimmed[lastIndex], out DstvUtility.NotchType notch);
                if (validCode) { contourPoint.Notch = notch; }
                else
                {
                    Console.WriteLine("Notch code is not valid");
                    contourPoint = null;
                    return false;
                }

                // A non-zero radius makes ProcessContourToCam build an arc starting at this point.
                contourPoint.Radius = Convert.ToDouble(valuesCollection[2].Value, CultureInfo.InvariantCulture);
                // Five numbers add the first weld prep angle and height; seven add the second pair
                // too.
                if (valuesCollection.Count >= 5)
                {
                    contourPoint.WeldPrepAngle1 = Convert.ToDouble(valuesCollection[3].Value, CultureInfo.InvariantCulture);
                    contourPoint.WeldPrepHeight1 = Convert.ToDouble(valuesCollection[4].Value, CultureInfo.InvariantCulture);
                }

                if (valuesCollection.Count == 7)
                {
                    contourPoint.WeldPrepAngle2 = Convert.ToDouble(valuesCollection[5].Value, CultureInfo.InvariantCulture);
                    contourPoint.WeldPrepHeight2 = Convert.ToDouble(valuesCollection[6].Value, CultureInfo.InvariantCulture);
                }
            }
            else
            {
                contourPoint = null;
                Console.WriteLine("Invalid number of doubles for AK block line");
                return false;
            }

            return retVal;
        }

        /// <summary>Reads a header block</summary>
        private bool ProcessHeaderBlock(DstvHeader header)
        {
            // find header start block
            bool headerFound = false;

            // Scans from the current cursor for a line equal to "ST". A start line on the very
            // last line is not found, because nothing could follow it.
            while (!headerFound && this.mCurrentLine < this.mLines.Count - 1)
            {
                if (string.Compare(this.mLines[this.mCurrentLine], STARTBLOCK) == 0)
                {
                    headerFound = true;
                }

                // The cursor ends just past the ST line, where the field reads begin.
                this.mCurrentLine++;
            }

            if (headerFound)
            {
                bool bLine;

                // use mCurrentLine to step through file.
                bLine = GetNextNonComment(out string line);
                // Header fields are read positionally, one non-comment line each: order, drawing,
                // phase, piece, steel quality, quantity, profile name, profile code, length, five
                // section sizes, weight, painting surface, four mitres, then four text lines. A
                // value that fails to parse leaves its field unchanged but still uses up its line.
                if (bLine) { header.OrderIdentification = line.Trim(); }

                bLine = GetNextNonComment(out line);
                if (bLine) { header.DrawingIdentification = line.Trim(); }

                bLine = GetNextNonComment(out line);
                if (bLine) { header.PhaseIdentification = line.Trim(); }

                bLine = GetNextNonComment(out line);
                if (bLine) { header.PieceIdentification = line.Trim(); }

                bLine = GetNextNonComment(out line);
                if (bLine) { header.SteelQuality = line.Trim(); }

                bLine = GetNextNonComment(out line);
                if (bLine)
                {
                    // Quantity is parsed as an integer; a line that does not parse leaves Quantity
                    // as it was.
                    bool convertIntCheck = int.TryParse(line, NumberStyles.Any, CultureInfo.InvariantCulture, out int value);
                    if (convertIntCheck) { header.Quantity = value; }
                }

                bLine = GetNextNonComment(out line);
                if (bLine) { header.ProfileName = line.Trim(); }

                bLine = GetNextNonComment(out line);
                if (bLine)
                {
                    // The profile code line sets Shape only when ConvertProfileCode recognises it.
                    bool convertShapeCheck = DstvUtility.ConvertProfileCode(line.Trim(), out DstvUtility.Shape shape);
                    if (convertShapeCheck) { header.Shape = shape; }
                }

                bLine = GetNextNonComment(out line);
                // The length line may carry a second value, the saw length.
                if (bLine) { ProcessHeaderLengthLine(line, header); }

                // Reads the next five lines as section sizes.
                ProcessShapeData(header, ref bLine, ref line);

                bLine = GetNextNonComment(out line);
                if (bLine)
                {
                    bool convertDoubleCheck = double.TryParse(line, NumberStyles.Any, CultureInfo.InvariantCulture, out double value);
                    if (convertDoubleCheck) { header.WeightPerMetre = value; }
                }

                bLine = GetNextNonComment(out line);
                if (bLine)
                {
                    bool convertDoubleCheck = double.TryParse(line, NumberStyles.Any, CultureInfo.InvariantCulture, out double value);
                    if (convertDoubleCheck) { header.PaintingSurface = value; }
                }

                // Reads the four mitre lines that follow the painting surface.
                ProcessMitreData(header, ref bLine, ref line);

                for (var x = 0; x < NUMBEROFCOMMENTLINES; x++)
                {
                    bLine = GetNextNonComment(out line);
                    // Text lines are stored as read; Read has already trimmed them.
                    if (bLine) { header.TextInformation[x] = line; }
                }
            }
            else { Console.WriteLine("No Start Block found"); }

            // Process and ProcessAsDstvFile go on to the block passes whether or not a header was
            // found.
            return headerFound;
        }

        /// <summary>Process mitre data from a header block line ignoring comment lines</summary>
        private void ProcessMitreData(DstvHeader header, ref bool bLineFound, ref string line)
        {
            // The four lines are web start, web end, flange start and flange end mitre, in that
            // order. The last line read is handed back through the ref parameters.
            bLineFound = GetNextNonComment(out line);
            if (bLineFound)
            {
                bool convertDoubleCheck = double.TryParse(line, NumberStyles.Any, CultureInfo.InvariantCulture, out double value);
                if (convertDoubleCheck) { header.WebStartMitre = value; }
            }

            bLineFound = GetNextNonComment(out line);
            if (bLineFound)
            {
                bool convertDoubleCheck = double.TryParse(line, NumberStyles.Any, CultureInfo.InvariantCulture, out double value);
                if (convertDoubleCheck) { header.WebEndMitre = value; }
            }

            bLineFound = GetNextNonComment(out line);
            if (bLineFound)
            {
                bool convertDoubleCheck = double.TryParse(line, NumberStyles.Any, CultureInfo.InvariantCulture, out double value);
                if (convertDoubleCheck) { header.FlangeStartMitre = value; }
            }

            bLineFound = GetNextNonComment(out line);
            if (bLineFound)
            {
                bool convertDoubleCheck = double.TryParse(line, NumberStyles.Any, CultureInfo.InvariantCulture, out double value);
                if (convertDoubleCheck) { header.FlangeEndMitre = value; }
            }
        }

        /// <summary>
        /// Reads five consecutive non-comment lines: profile height, flange width, flange
        /// thickness, web thickness and root radius.
        /// </summary>
        private void ProcessShapeData(DstvHeader header, ref bool bLineFound, ref string line)
        {
            bLineFound = GetNextNonComment(out line);
            if (bLineFound)
            {
                bool convertDoubleCheck = double.TryParse(line, NumberStyles.Any, CultureInfo.InvariantCulture, out double value);
                if (convertDoubleCheck) { header.ProfileHeight = value; }
            }

            bLineFound = GetNextNonComment(out line);
            if (bLineFound)
            {
                bool convertDoubleCheck = double.TryParse(line, NumberStyles.Any, CultureInfo.InvariantCulture, out double value);
                if (convertDoubleCheck) { header.FlangeWidth = value; }
            }

            bLineFound = GetNextNonComment(out line);
            if (bLineFound)
            {
                bool convertDoubleCheck = double.TryParse(line, NumberStyles.Any, CultureInfo.InvariantCulture, out double value);
                if (convertDoubleCheck) { header.FlangeThickness = value; }
            }

            bLineFound = GetNextNonComment(out line);
            if (bLineFound)
            {
                bool convertDoubleCheck = double.TryParse(line, NumberStyles.Any, CultureInfo.InvariantCulture, out double value);
                if (convertDoubleCheck) { header.WebThickness = value; }
            }

            bLineFound = GetNextNonComment(out line);
            if (bLineFound)
            {
                bool convertDoubleCheck = double.TryParse(line, NumberStyles.Any, CultureInfo.InvariantCulture, out double value);
                if (convertDoubleCheck) { header.RootRadius = value; }
            }
        }

        private void ProcessHeaderLengthLine(string line, DstvHeader header)
        {
            // Splits on spaces and commas, and RemoveEmptyEntries drops the gaps. For example,
            // "6000.00, 5998.50" gives Length 6000 and SawLength 5998.5.
            char[] charSeparators = { ' ', ',' };

            string[] values = line.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);
            int numvals = values.Length;
            if (numvals > 0)
            {
                bool convertDoubleCheck = false;
                convertDoubleCheck = double.TryParse(values[0], NumberStyles.Any, CultureInfo.InvariantCulture, out double value);
                if (convertDoubleCheck) { header.Length = value; }

                // The saw length is taken only when there are exactly two values; three or more
                // set Length alone.
                if (numvals == 2)
                {
                    convertDoubleCheck = double.TryParse(values[1], NumberStyles.Any, CultureInfo.InvariantCulture, out value);
                    if (convertDoubleCheck) { header.SawLength = value; }
                }
            }
        }

        /// <summary>
        /// gets first line from file that is not a comment
        /// </summary>
        /// <param name="nextNonCommentLine"></param>
        private bool GetNextNonComment(out string nextNonCommentLine)
        {
            // Returns the line at the cursor if it does not start with "**", then moves the cursor
            // past it; comment lines are stepped over. An empty line counts as a value and comes
            // back as "".
            bool nextLineFound = false;
            nextNonCommentLine = string.Empty;
            // The last line of the file is never returned, because the loop stops one line before
            // the end.
            while (this.mCurrentLine < this.mLines.Count - 1 && !nextLineFound)
            {
                if (!this.mLines[this.mCurrentLine].StartsWith(COMMENT, StringComparison.InvariantCulture))
                {
                    nextNonCommentLine = this.mLines[this.mCurrentLine];
                    this.mCurrentLine++;
                    nextLineFound = true;
                    break;
                }

                this.mCurrentLine++;
            }

            return nextLineFound;
        }

        private bool ProcessKOLine(string currentLine, DstvScribePoint scribePoint)
        {
            // Reads one scribe point. For example, "v 100.00o 50.00" gives face v, X 100 with
            // reference 'o', and Y 50; a third number is taken as the radius only when there are
            // exactly three.
            bool retVal = true;
            double dblvalue;
            string trimmed = currentLine.Trim();
            MatchCollection valuesCollection =
                Regex.Matches(trimmed, TOMATCH);
            for (var x = 0; x < valuesCollection.Count; x++)
            {
                bool checkDouble = double.TryParse(valuesCollection[x].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out dblvalue);
                if (!checkDouble)
                {
                    Console.WriteLine("Problem reading double , element %i\n", x);
                    scribePoint = null;
                    return false;
                }
            }

            // check for correct number of values.
            if (valuesCollection.Count >= 2)
            {
                // An unrecognised first character leaves Face as constructed; retVal is then
                // decided by the dimension reference check below.
                retVal = Utility.ConvertFaceToDSTVFace(trimmed[0], out Face dstvFace);
                if (retVal) { scribePoint.Face = dstvFace; }

                scribePoint.X = Convert.ToDouble(valuesCollection[0].Value, CultureInfo.InvariantCulture);
                int lastIndex = valuesCollection[0].Index + valuesCollection[0].Length;
                // As with contour points, the character directly after X must be a valid dimension
                // reference, or the line is rejected.
                retVal = DstvUtility.ConvertReferenceCodeToDimensionalReference(trimmed[lastIndex], out DimensionReference dimRef);
                if (retVal) { scribePoint.DimensionReference = dimRef; }
                else
                {
                    Console.WriteLine("Dimension code is not valid");
                    scribePoint = null;
                    return false;
                }

                scribePoint.Y = Convert.ToDouble(valuesCollection[1].Value, CultureInfo.InvariantCulture);
                if (valuesCollection.Count == 3)
                {
                    scribePoint.Radius = Convert.ToDouble(valuesCollection[2].Value, CultureInfo.InvariantCulture);
                }
            }
            else
            {
                scribePoint = null;
                Console.WriteLine("Invalid number of doubles for KO block line");
                return false;
            }

            return retVal;
        }

        /// <summary> Checks for a comment line</summary>
        private static bool CommentLine(string currentLine)
        {
            // A line counts as a comment when its first two characters are "**"; shorter lines
            // never do.
            bool isComment = false;
            if (currentLine.Length >= 2)
            {
                if (currentLine.StartsWith(COMMENT))
                {
                    isComment = true;
                }
            }

            return isComment;
        }

        /// <summary>
        /// has end of member been reached...
        /// </summary>
        private bool GetNextLineNumber()
        {
            // Moves the cursor one line down. It returns false on the last line and leaves the
            // cursor there, which is how the block loops detect the end of the file.
            bool retVal = true;
            if (CurrentLineNumber < this.mLines.Count - 1) { CurrentLineNumber += 1; }
            else { retVal = false; }

            return retVal;
        }

        /// <summary>
        /// maps all remaining file details to Strucam information
        /// </summary>
        private void MapToCam(DstvData data, Piece currentPiece)
        {
            // map header
            MapHeaderDataToCam(data, currentPiece);

            // map holes
            MapHoleDataToCam(data, currentPiece);

            // sort holes
            currentPiece.HoleList.Sort();

            // map contours
            MapContourDatatoCam(data, currentPiece);
            // MapToCam maps in this order: header, holes, hole sort, contours, KO marks, SL lines,
            // tee face remapping, then SI stamps. Because stamps come after the tee step, their
            // fittings keep the faces read from the file, while KO mark fittings are remapped.
            currentPiece.ProcessInternalContours();

            // map Ko blocks
            MapKoDataToCam(data, currentPiece);

            // map Sl blocks
            MapSLDataToCam(data, currentPiece);

            // modify for tees
            if (currentPiece.PieceSection.Shape == "TEE") { ModifyTeeFromDstv(currentPiece); }

            // map SI details
            MapSIBlockDataToCam(data, currentPiece);
        }

        /// <summary>
        /// Maps all polyline slot lines to CAM
        /// </summary>
        private void MapSLDataToCam(DstvData data, Piece currentPiece)
        {
            // Each parsed SL polyline becomes one SLPolyLine on the piece, in file order.
            foreach (DstvSLPolyLine polyLine in data.SlotLines)
            {
                ProcessSlotPolyLineToCam(polyLine, currentPiece);
            }
        }

        /// <summary>
        /// Maps an individual poly line slot to Cam
        /// Creates an SL slot line object
        /// </summary>
        private void ProcessSlotPolyLineToCam(DstvSLPolyLine dstvPolyLine, Piece currentPiece)
        {
            // set up local variables
            Face currentFace = dstvPolyLine.Face;
            // Every point gets the polyline face, which the SL pass took from the first point's
            // line.
            var camPolyLine = new SLPolyLine(currentPiece);

            // map points
            for (var index = 0; index < dstvPolyLine.CutPoint.Count; index++)
            {
                DstvSLPoint dstvCutPoint = dstvPolyLine.CutPoint[index];
                // FullPower is true only for the FULL power code; a point with no 'z' code keeps
                // its constructed Power.
                var polyPoint = new SLPoint(currentFace, currentPiece) {
                    Point = {
                        X = dstvCutPoint.X,
                        Y = dstvCutPoint.Y
                    },
                    Radius = dstvCutPoint.Radius,
                    DimRef = dstvCutPoint.DimensionReference,
                    FullPower = (dstvCutPoint.Power == DstvUtility.SLPowerCode.FULL)
                };
                camPolyLine.SLPoints.Add(polyPoint);
            }

            // set face
            camPolyLine.Face = currentFace;

            // store object
            currentPiece.SLPolyLines.Add(camPolyLine);
        }

        /// <summary>
        /// Each stamp becomes a text fitting carrying position, angle, height, dimension reference
        /// and the stamp text as MarkName.
        /// </summary>
        private void MapSIBlockDataToCam(DstvData data, Piece currentPiece)
        {
            // create fitting for text here
            if (data.StampLists.Count < 1)
            {
                return;
            }

            // populate fittings ST #ST plate
            foreach (DstvStamp stamp in data.StampLists)
            {
                var fitting = new Fitting {
                    Face = stamp.Face,
                    X = stamp.X,
                    Y = stamp.Y,
                    Angle = stamp.TextAngle,
                    DstvDimensionalReference = stamp.DimensionReference,
                    Height = stamp.TextHeight,
                    MarkName = stamp.Text
                };

                // store fitting
                currentPiece.Fittings.Add(fitting);
            }
        }

        /// <summary>modifies points from Dstv data file format into CAM equivalents for TEE</summary>
        private void ModifyTeeFromDstv(Piece currentPiece)
        {
            // Applies the tee face rotation from DstvTeeFaceToCamFace to holes, top-level profiles
            // and fitting profiles, and mirrors Y on some faces.
            if (currentPiece.PieceSection.Shape != "TEE")
            {
                return;
            }

            // holes first
            foreach (Hole testHole in currentPiece.HoleList)
            {
                Face convertedFace = DstvTeeFaceToCamFace(testHole.Face);
                // Holes that land on BOTTOM, which were LEFT in the file, are mirrored across the
                // section depth: with depth 150, Y 40 becomes 110.
                testHole.Face = convertedFace;
                if (convertedFace == Face.BOTTOM)
                {
                    testHole.Y = currentPiece.Section.Depth - testHole.Y;
                }
            }

            // top level profiles
            foreach (Profile testprofile in currentPiece.Profiles)
            {
                Face convertedFace = DstvTeeFaceToCamFace(testprofile.Face);
                testprofile.Face = convertedFace;
                // The depth is taken after the new face is set, so it belongs to the converted
                // face.
                double profiledepth = testprofile.GetDepthOfFace();
                bool changeNeeded = false;
                // Top-level profiles are mirrored when they land on BOTTOM or TOP.
                if (convertedFace == Face.BOTTOM || convertedFace == Face.TOP) { changeNeeded = true; }

                for (var index = 0; index < testprofile.ProfilePoints.Count; index++)
                {
                    ProfilePoint profilePoint = testprofile.ProfilePoints[index];
                    profilePoint.Face = convertedFace;
                    if (changeNeeded) { profilePoint.Point.Y = profiledepth - profilePoint.Point.Y; }
                }
            }

            // profiles
            for (var testIndex = 0; testIndex < currentPiece.Fittings.Count; testIndex++)
            {
                Fitting testFitting = currentPiece.Fittings[testIndex];
                // Fittings, such as KO mark fittings, are remapped too, and their profiles are
                // mirrored when they land on LEFT or RIGHT.
                Face convertedFace = DstvTeeFaceToCamFace(testFitting.Face);
                testFitting.Face = convertedFace;
                for (var pIndex = 0; pIndex < testFitting.Profiles.Count; pIndex++)
                {
                    Profile testprofile = testFitting.Profiles[pIndex];
                    Face convertedPrFace = DstvTeeFaceToCamFace(testprofile.Face);
                    testprofile.Face = convertedPrFace;
                    bool changeNeeded = false;
                    double profiledepth = testprofile.GetDepthOfFace();
                    if (convertedPrFace == Face.LEFT || convertedPrFace == Face.RIGHT) { changeNeeded = true; }

                    for (int ppIndex = 0; ppIndex < testprofile.ProfilePoints.Count; ppIndex++)
                    {
                        ProfilePoint profilePoint = testprofile.ProfilePoints[ppIndex];
                        profilePoint.Face = convertedPrFace;
                        if (changeNeeded) { profilePoint.Point.Y = profiledepth - profilePoint.Point.Y; }
                    }
                }
            }
        }

        private static Face DstvTeeFaceToCamFace(Face dstvTeeFace)
        {
            // Rotates tee faces one step: TOP to LEFT, LEFT to BOTTOM, BOTTOM to RIGHT, RIGHT to
            // TOP. Any other face is returned unchanged.
            Face retVal = dstvTeeFace;
            switch (dstvTeeFace)
            {
                case Face.TOP:
                    retVal = Face.LEFT;
                    break;

                case Face.LEFT:
                    retVal = Face.BOTTOM;
                    break;

                case Face.BOTTOM:
                    retVal = Face.RIGHT;
                    break;

                case Face.RIGHT:
                    retVal = Face.TOP;
                    break;
            }

            return retVal;
        }

        private void MapKoDataToCam(DstvData data, Piece currentPiece)
        {
            // Each scribe contour becomes its own fitting holding one mark profile.
            foreach (DstvScribeContour curContour in data.MarkContours)
            {
                ProcessScribeContourToCam(curContour, currentPiece);
            }
        }

        // assumes that a piece has external and internal profiles
        // if not the the contour becomes external
        private void MapContourDatatoCam(DstvData dstvData, Piece currentPiece)
        {
            // When no AK contour was read, the piece is flagged as having no external contours and
            // CreateContours is called on the data. Anything it adds to the contour lists goes
            // through the loops below.
            if (dstvData.ExternalContours.Count == 0)
            {
                currentPiece.HasExternalContours = false;
                dstvData.CreateContours();
            }

            DstvUtility.Shape pieceShape = dstvData.Header.Shape;

            // process external contours
            foreach (DstvContour curContour in dstvData.ExternalContours)
            {
                // Contours with fewer than three points are not mapped.
                if (curContour.ContourPoints.Count >= 3)
                {
                    ProcessContourToCam(pieceShape, curContour, currentPiece);
                }
            }

            // process internal contours
            foreach (DstvContour curContour in dstvData.InternalContours)
            {
                if (curContour.ContourPoints.Count >= 3)
                {
                    ProcessContourToCam(pieceShape, curContour, currentPiece);
                }
            }
        }

        // process a contour - sorts out arcs.. converts them to straight line  segments
        // note Cam profiles are anticlockwise, and Dstv profiles are clockwise.
        // need to process against clockwise from Dstv to give correct result
        private bool ProcessContourToCam(DstvUtility.Shape pieceShape, DstvContour currentContour, Piece currentPiece)
        {
            // create a new strucam profile object
            var newProfile = new Profile(currentPiece);

            // map contour Face
            Face currentFace = currentContour.Face;
            // Every profile point, straight or arc, takes the contour face rather than the face on
            // its own line.
            newProfile.Face = currentFace;

            // check that the profile is closed, there will be double points at each end of
            // the profile if it is so can use this to see if profile is closed or not
            bool canClose = true;
            // A DSTV contour repeats its first point at the end, so the last point is the natural
            // predecessor of index 0.
            DstvContourPoint prevPoint = currentContour.ContourPoints[currentContour.ContourPoints.Count - 1];

            // Each point is compared with the previous point kept in prevPoint, which starts at the
            // last point of the contour, so a point that repeats its predecessor within 0.1
            // (squared distance under 0.01) is dropped, except index 0, which is always emitted.
            for (var i = 0; i < currentContour.ContourPoints.Count; i++)
            {
                // convert Dstv contour points to profile points,

                // check if it is an arc, or just an angle
                DstvContourPoint currentPoint = currentContour.ContourPoints[i];

                // get distance between this point, and the previous point
                double sqDist = (currentPoint.X - prevPoint.X) * (currentPoint.X - prevPoint.X)
                                + (currentPoint.Y - prevPoint.Y) * (currentPoint.Y - prevPoint.Y);

                // ignore double points in the contour, profiles are closed automatically
                if (sqDist >= 0.01 || i == 0)
                {
                    // The last point repeats the first, whose arc is drawn at index 0, so it only
                    // closes the profile.
                    if (Math.Abs(currentPoint.Radius) > 1e-08 && i < currentContour.ContourPoints.Count - 1)
                    {
                        // radialProfile marks an arc whose centre is an END notch point; skipFirst
                        // stays false in this method, so arc emission starts at x = 0.
                        bool radialProfile = false;
                        DstvContourPoint arcStart = null;
                        double arcRadius = currentPoint.Radius;
                        int antiClockSwitch = 1;
                        bool skipFirst = false;
                        // External contours on LEFT or TOP get a negative radius sign for the
                        // centre search. Every other case is positive, so the sign chooses which
                        // of the two possible centres is used.
                        if (currentContour.TypeOfContour == DstvContour.ContourType.EXTERNAL)
                        {
                            if (currentFace == Face.LEFT || currentFace == Face.TOP)
                            {
                                antiClockSwitch = -1; // anticlockwise profile
                            }
                            else if (currentFace == Face.RIGHT || currentFace == Face.BOTTOM)
                            {
                                antiClockSwitch = 1; // clockwise profile
                            }
                        }
                        else { antiClockSwitch = 1; } // clockwise, holes are anti clockwise so inverse

                        // The arc starts at the current point and ends at the next one, unless a
                        // notch shifts the end.
                        DstvContourPoint arcStartPoint = currentPoint; // set line arc start point
                        int arcEndIndex;
                        // The last point starts no arc (see above), so this wrap to index 1 is
                        // not reached; the notch cases below wrap the same way.
                        if (i == currentContour.ContourPoints.Count - 1)
                        {
                            arcEndIndex = 1; // last point is always same as first
                                             // so set end index to 1 as a special case
                        }
                        else { arcEndIndex = i + 1; } // end index is the point after the current point

                        // set atart point, end point and mid point.
                        DstvContourPoint testPoint = currentContour.ContourPoints[arcEndIndex];
                        // look at next notch
                        switch (testPoint.Notch)
                        {
                            // A START notch on the next point is stepped over, so the arc ends one
                            // point further on.
                            case DstvUtility.NotchType.START:
                                if (arcEndIndex == currentContour.ContourPoints.Count - 1)
                                {
                                    arcEndIndex = 1; // last point is always same as first
                                                     // so set end index to 1 as a special case
                                }
                                else { arcEndIndex = arcEndIndex + 1; }

                                testPoint = currentContour.ContourPoints[arcEndIndex];
                                break;

                            // for points with end notch, need to check how it should be processed
                            case DstvUtility.NotchType.END:
                                // if radius of end notch is the same as for current point,
                                // this is effectively a radial profile
                                if (Math.Abs(testPoint.Radius - currentPoint.Radius) < 0.01)
                                {
                                    // An END notch point with the same radius, within 0.01, is
                                    // taken as the arc centre, and the arc end moves two points
                                    // past it.
                                    radialProfile = true;
                                    arcStart = testPoint;
                                    if (arcEndIndex == currentContour.ContourPoints.Count - 1)
                                    {
                                        arcEndIndex = 1; // last point is always same as first
                                                         // so set end index to 1 as a special case
                                    }
                                    else { arcEndIndex = arcEndIndex + 1; }

                                    if (arcEndIndex == currentContour.ContourPoints.Count - 1)
                                    {
                                        arcEndIndex = 1; // last point is always same as first
                                                         // so set end index to 1 as a special case
                                    }
                                    else { arcEndIndex = arcEndIndex + 1; }

                                    testPoint = currentContour.ContourPoints[arcEndIndex];
                                }

                                break;

                            case DstvUtility.NotchType.NONE:
                                break;

                        } // switch (testPoint.Notch)

                        // For example, with a radius on point 2 and no notch on point 3, the arc
                        // runs from point 2 to point 3.
                        DstvContourPoint arcEndPoint = testPoint; // set arc end point

                        // check for semi circles
                        bool semi = false;
                        double cX;
                        double cY;
                        if (radialProfile)
                        {
                            // A radial arc is centred on the END notch point itself, with no
                            // centre search.
                            cX = arcStart.X;
                            cY = arcStart.Y;
                        }
                        else
                        {
                            if (Math.Abs(arcEndPoint.X - arcStartPoint.X) < 0.001
                                && Math.Abs(arcEndPoint.Y - arcStartPoint.Y) < 0.001)
                            {
                                // start and end points are the same
                                semi = true;
                                // When the start and end coincide, the arc is drawn as a full
                                // circle, and the contour's middle point is used as the second
                                // point for the centre search.
                                int semiIndex = currentContour.ContourPoints.Count / 2;
                                DstvContourPoint semiPoint = currentContour.ContourPoints[semiIndex]; // need one middle point
                                Geometry.FindCentreFromRadiusAndTwoPoints(arcStartPoint.X, arcStartPoint.Y
                                    , semiPoint.X, semiPoint.Y, antiClockSwitch * arcRadius, out cX, out cY);
                            }
                            else
                            {
                                // find arc centre,
                                Geometry.FindCentreFromRadiusAndTwoPoints(arcStartPoint.X
                                    , arcStartPoint.Y, arcEndPoint.X, arcEndPoint.Y, antiClockSwitch * arcRadius, out cX
                                    , out cY);
                            }
                        }

                        // calculate start angle, and end angle
                        double sa;
                        double ea;
                        if (semi)
                        {
                            // A full circle sweeps from 0 to 2π.
                            sa = 0;
                            ea = Math.PI * 2;
                        }
                        else
                        {
                            sa = Math.Atan2(arcStartPoint.Y - cY, arcStartPoint.X - cX);
                            ea = Math.Atan2(arcEndPoint.Y - cY, arcEndPoint.X - cX);
                        }

                        // Unwraps the Atan2 angles so the sweep runs the right way. With a
                        // negative signed radius, sa = -2.5 and ea = 2.5 give sa = 3.783, and the
                        // sweep is 2.5 - 3.783 = -1.283.
                        if (antiClockSwitch * arcRadius < 0)
                        {
                            if (sa < ea && sa * ea < 0)
                            {
                                sa = sa + 2.0 * Math.PI;
                            }
                            else if (Math.Abs(ea - Math.PI) < 0.001
                                     && sa > -0.001)
                            {
                                ea = -Math.PI;
                            }
                        }
                        else
                        {
                            // With a positive signed radius, sa = 2.5 and ea = -2.5 give ea =
                            // 3.783 and a sweep of 1.283.
                            if (sa > ea)
                            {
                                ea = ea + 2.0 * Math.PI;
                            }
                            else if (Math.Abs(sa - Math.PI) < 0.001
                                     && ea > -0.001)
                            {
                                sa = -Math.PI;
                            }
                        }

                        // The sign of the sweep sets the direction in which points are placed.
                        double sweep = ea - sa;
                        // set up initial sweep values.  Segments should be evenly spread over arc
                        // i.e angles should should keep to a multiple of 18 degrees
                        // need a minimum number of segments though, if radius is small, there will be gaps at the top

                        // set intitial number of points from arc
                        var segs = Convert.ToInt32(Math.Ceiling(sweep / (Math.PI / 10.0)));

                        // convert to absolute value
                        segs = Math.Abs(segs);
                        double absSweep = Math.Abs(sweep);

                        while (absSweep > 2.0 * Math.PI)
                        {
                            absSweep = absSweep - 2.0 * Math.PI;
                        }

                        // A second count keeps chords near 48 units of arc length. A radius of 500
                        // over π/2 gives ceil(785.4 / 48) = 17 segments, which beats the 18-degree
                        // count.
                        int minSegs = Convert.ToInt32(Math.Ceiling(Math.Abs(arcRadius) * absSweep
                            / 48.0));
                        segs = Math.Max(segs, minSegs); // take maximum number of static segments =
                                                        // calculated intital sweep, or sweep needed to close gap because of radius

                        if (segs < 5)
                        {
                            // Small arcs are raised to five; a radius of 10 over π/4 gives 3 from
                            // the angle rule and 1 from the length rule, so 5 are used.
                            segs = 5; // set minimum number of segments to five.
                        }

                        int firstIndex = 0;
                        if (skipFirst)
                        {
                            firstIndex = 1;
                        }

                        // The arc end point itself is not emitted here. It is added by the next
                        // pass, because i jumps to arcEndIndex - 1 and the loop then increments;
                        // an end wrapped to index 1 was already added at the start.
                        for (int x = firstIndex; x < segs; x++)
                        {
                            // add the new points to the local profile
                            double ang = sa + x * sweep / segs;

                            // Points sit on the circle at sa + x·sweep/segs for x from 0 to segs -
                            // 1; the magnitude of the radius is used because its sign only chose
                            // the centre.
                            var arcPoint = new Pair(cX + Math.Abs(arcRadius) * Math.Cos(ang)
                                , cY + Math.Abs(arcRadius) * Math.Sin(ang));
                            // Bevels come from the arc start point, which is the current point, so
                            // every arc point carries that point's weld prep values.
                            var firstBevel = new Pair(arcStartPoint.WeldPrepAngle1, currentPoint.WeldPrepHeight1);
                            var secondBevel = new Pair(arcStartPoint.WeldPrepAngle2, currentPoint.WeldPrepHeight2);
                            var arcProfilePoint = new ProfilePoint(currentPiece, currentFace, arcPoint, firstBevel, secondBevel);
                            arcProfilePoint.DstvDimensionalReference = arcStartPoint.DimensionReference;

                            newProfile.ProfilePoints.Add(arcProfilePoint);
                        }

                        if (semi)
                        {
                            // A full circle is closed by adding the point at angle 0, which the
                            // segment loop stops short of.
                            double seX = cX + Math.Abs(arcRadius) * Math.Cos(0.0);

                            var closingPoint = new Pair(seX, cY + Math.Abs(arcRadius) * Math.Sin(0.0));
                            var firstBevel = new Pair(arcStartPoint.WeldPrepAngle1, currentPoint.WeldPrepHeight1);
                            var secondBevel = new Pair(arcStartPoint.WeldPrepAngle2, currentPoint.WeldPrepHeight2);
                            var closingProfilePoint = new ProfilePoint(currentPiece, currentFace, closingPoint, firstBevel, secondBevel);
                            closingProfilePoint.DstvDimensionalReference = arcStartPoint.DimensionReference;

                            newProfile.ProfilePoints.Add(closingProfilePoint);
                        }

                        // This value is overwritten by the prevPoint = currentPoint assignment below.
                        prevPoint = arcEndPoint;

                        // Because the loop increments i, the next point processed is arcEndIndex.
                        // When arcEndIndex wrapped to 1, the contour has come round and the loop ends.
                        i = arcEndIndex > i ? arcEndIndex - 1 : currentContour.ContourPoints.Count;
                    }
                    else
                    {
                        // A point without a radius, or the closing last point, is copied directly.
                        // Y goes through ConvertYDimension for angle profiles, which returns it
                        // unchanged.
                        double newY = currentPoint.Y;
                        if (pieceShape == DstvUtility.Shape.ANGLE_PROFILE)
                        {
                            newY = ConvertYDimension(currentPoint.Y, currentFace, currentPiece);
                        }

                        var point = new Pair(currentPoint.X, newY);
                        var firstBevel = new Pair(currentPoint.WeldPrepAngle1, currentPoint.WeldPrepHeight1);
                        var secondBevel = new Pair(currentPoint.WeldPrepAngle2, currentPoint.WeldPrepHeight2);
                        var profilePoint = new ProfilePoint(currentPiece, currentFace, point, firstBevel, secondBevel);
                        profilePoint.DstvDimensionalReference = currentPoint.DimensionReference;
                        newProfile.ProfilePoints.Add(profilePoint);
                    }
                }

                // update prevPoint
                prevPoint = currentPoint;
            }

            // A profile is kept only if it has at least four points and its first and last points
            // agree within 0.001 in X and in Y.
            int count = newProfile.ProfilePoints.Count;
            // check that profile has at least four points
            if (count >= 4)
            {
                ProfilePoint firstProfilePoint = newProfile.ProfilePoints[0];
                ProfilePoint lastProfilePoint = newProfile.ProfilePoints[count - 1];
                if (Math.Abs(firstProfilePoint.X - lastProfilePoint.X) > 0.001)
                {
                    canClose = false;
                }
                else if (Math.Abs(firstProfilePoint.Y - lastProfilePoint.Y) > 0.001)
                {
                    canClose = false;
                }
            }
            else // reject point as not enough space to make three distict edges.
            {
                canClose = false;
            }

            // only closed profiles are added to the current piece
            if (canClose)
            {
                // Delete the last Profile Point .. it is the same as the first point.
                count = newProfile.ProfilePoints.Count;
                // The duplicate closing point is dropped, because profiles are closed
                // automatically.
                newProfile.ProfilePoints.RemoveAt(count - 1);

                // set the profile type and the direction of the profile
                switch (currentContour.TypeOfContour)
                {
                    case DstvContour.ContourType.INTERNAL:
                        newProfile.ProfileTypeSetting = Profile.ProfileType.INTERNAL;
                        // Internal profiles are set to direction 1 and external ones to -1,
                        // whatever direction the points were produced in.
                        if (newProfile.ContourDirection != 1)
                        {
                            newProfile.SetRotation(1);
                        }

                        break;

                    case DstvContour.ContourType.EXTERNAL:
                        newProfile.ProfileTypeSetting = Profile.ProfileType.EXTERNAL;
                        if (newProfile.ContourDirection != -1)
                        {
                            newProfile.SetRotation(-1);
                        }

                        break;
                }

                currentPiece.Profiles.Add(newProfile);

                // special case for bent flats simply mention that this is a profile for tagging
                if (pieceShape == DstvUtility.Shape.ANGLE_PROFILE)
                {
                    // Any closed contour on an ANGLE_PROFILE piece flags the piece as a profile.
                    currentPiece.IsProfile = true;
                }
            }

            return canClose;
        }

        // check if the current and next point line up to create a semi circle.
        // checks if radii are the same, and centre at the end is -180 degrees from the current point.
        private bool SemiCircle(DstvContourPoint currentPoint, DstvContourPoint nextPoint, int direction)
        {
            // Tests whether two points with equal radii, within 0.01, form at least a half circle.
            // For example, (0,0) and (20,0) with radius 10 give the centre (10,0) and angles π and
            // 0. With a positive signed radius, π becomes -π, the difference is π, and the result
            // is true.
            bool retVal = false;
            double cx;
            double cy;
            if (Math.Abs(currentPoint.Radius - nextPoint.Radius) < 0.01)
            {
                double radius = currentPoint.Radius;
                bool validArc =
                    Geometry.FindCentreFromRadiusAndTwoPoints(currentPoint.X, currentPoint.Y, nextPoint.X
                                                              , nextPoint.Y, direction * radius, out cx, out cy);
                if (validArc)
                {
                    // convert to angles..
                    double startAngle = Math.Atan2(currentPoint.Y - cy, currentPoint.X - cx);
                    double endAngle = Math.Atan2(nextPoint.Y - cy, nextPoint.X - cx);

                    // direction of arc, obviously an arc and does not include complete circles
                    if (direction * radius < 0)
                    {
                        // The same unwrapping as in ProcessContourToCam, except that here the
                        // positive case also requires opposite signs before 2π is added.
                        if ((startAngle < endAngle) && (startAngle * endAngle < 0))
                        {
                            startAngle = startAngle + 2.0 * Math.PI;
                        }
                        else if (Math.Abs(endAngle - Math.PI) < 0.01 && startAngle > -0.01)
                        {
                            endAngle = -Math.PI;
                        }
                    }
                    else
                    {
                        if ((startAngle > endAngle) && (startAngle * endAngle < 0))
                        {
                            endAngle = endAngle + 2.0 * Math.PI;
                        }
                        else if ((Math.Abs(startAngle - Math.PI) < 0.01) && (endAngle > -0.01))
                        {
                            startAngle = -Math.PI;
                        }
                    }

                    // if the angle between the two is PI then there is a semicircle
                    if (Math.Abs(startAngle - endAngle) >= Math.PI)
                    {
                        retVal = true;
                    }
                }
            }

            return retVal;
        }

        private bool ProcessScribeContourToCam(DstvScribeContour currentContour, Piece currentPiece)
        {
            // create a new strucam profile object
            Face currentFace = currentContour.Face;

            // Each call adds one fitting with a single MARK profile and returns true.
            bool retVal = true;

            // create a new strucam fitting object or get current one - should never be more than one at a time.. use same object for contours
            var newFitting = new Fitting();

            // create a new strucam profile object
            var markProfile = new Profile(currentPiece);

            for (var i = 0; i < currentContour.MarkPoint.Count; i++)
            {
                // convert Dstv contour points to profile points,
                DstvScribePoint curmarkPoint = currentContour.MarkPoint[i];
                // Mark points are copied as straight points with the contour face; radius values
                // read from KO lines are not used.
                var profilePoint = new ProfilePoint(currentPiece, currentFace);
                profilePoint.X = curmarkPoint.X;
                profilePoint.Y = curmarkPoint.Y;
                profilePoint.DstvDimensionalReference = curmarkPoint.DimensionReference;
                markProfile.ProfilePoints.Add(profilePoint);
            }

            markProfile.ScribeProfileType = ScribeType.MARK;

            // set face
            markProfile.Face = currentFace;

            // set up a new fitting at the moment mark is the same as text
            newFitting.Face = currentFace;
            // The fitting gets an empty MarkName if none is set, since it carries no text.
            if (newFitting.MarkName == null) { newFitting.MarkName = string.Empty; }

            newFitting.Profiles.Add(markProfile);
            currentPiece.Fittings.Add(newFitting);

            return retVal;
        }

        /// <summary> Maps hole information from DSTV file to StruCAM</summary>
        private void MapHoleDataToCam(DstvData data, Piece currentPiece)
        {
            // Slot numbers start at 1 and are shared by a slot hole and its end hole, then
            // incremented, so each pair has its own id.
            int slotId = 1;
            for (var i = 0; i < data.Holes.Count; i++)
            {
                DstvHole curHole = data.Holes[i];

                var hole = new Hole(currentPiece);
                hole.X = curHole.X;

                // map straight, or converted Y
                hole.Y = ConvertYDimension(curHole.Y, curHole.Face, currentPiece);
                // Every path starts from the file diameter, position, face and reference; the
                // branches below overwrite what they need.
                hole.Diameter = curHole.Diameter;
                hole.Face = curHole.Face;

                hole.DimReference = curHole.DimensionReference;

                switch (curHole.TypeOfHole)
                {
                    case DstvHole.HoleType.ROUND:
                        if (curHole.IsASlot)
                        {
                            // A slot with a zero diameter is sized from its slot height and width
                            // instead.
                            if( Math.Abs( curHole.Diameter ) < 1e-08 )
                            {
                                // Equal height and width make a square hole of that size rather
                                // than a slot.
                                if( Math.Abs( curHole.SlotHeight - curHole.SlotWidth ) < 1e-08 )
                                {
                                    hole.Diameter = curHole.SlotHeight ;

                                    switch (mSquareLocation)
                                    {
                                        // Centre shifts X by half the size: size 20 moves X from
                                        // 100 to 110. Bottom also moves Y by 10.
                                        case SquareHoleLocation.Centre:
                                            hole.X += 0.5 * hole.Diameter;
                                            break;
                                        case SquareHoleLocation.Bottom:
                                            hole.X += 0.5 * hole.Diameter;
                                            hole.Y += 0.5 * hole.Diameter;
                                            break;
                                    }
                                    hole.ToolType = ToolType.SLOT_DRILLED_ROUND;

                                    currentPiece.HoleList.Add(hole);
                                    // The square hole is added and the loop moves to the next
                                    // hole.
                                    continue;
                                }
                                else
                                {
                                    // A zero-diameter slot with unequal sides is drilled with the
                                    // slot height as diameter and the width as length.
                                    hole.IsSlot = true ;
                                    hole.ToolType = ToolType.SLOT_DRILLED_SLOT ;
                                    hole.Diameter = curHole.SlotHeight ;
                                    hole.SlotLength = curHole.SlotWidth ;
                                    hole.SlotAngle = curHole.Angle ;
                                    hole.SlotId = slotId ;

                                    switch (mSquareLocation)
                                    {
                                        case SquareHoleLocation.Centre:
                                            break;
                                        case SquareHoleLocation.Bottom:
                                            // Bottom moves the start along the normal to the slot
                                            // by half the diameter. At angle 0 with height 20, X
                                            // is unchanged and Y goes from 50 to 60.
                                            hole.X -= 0.5 * hole.Diameter * Math.Sin(curHole.Angle * DEGTORAD);
                                            hole.Y += 0.5 * hole.Diameter * Math.Cos(curHole.Angle * DEGTORAD);
                                            break;
                                    }

                                    currentPiece.HoleList.Add(hole);

                                    // create a matching phantom hole
                                    var phantomHole = new Hole(currentPiece);
                                    // A virtual partner hole marks the far end of the slot, linked
                                    // by SlotId.
                                    phantomHole.Face = hole.Face;
                                    phantomHole.Diameter = curHole.SlotHeight;
                                    phantomHole.IsVirtual = true;
                                    phantomHole.ToolType = ToolType.SLOT_DRILLED_SLOT;
                                    // The end lies one slot width along the angle from the file
                                    // position: width 60 at angle 0 puts it at X 160.
                                    phantomHole.X = curHole.X + Math.Cos(curHole.Angle * DEGTORAD) * curHole.SlotWidth;
                                    double Yadj = Math.Sin(curHole.Angle * DEGTORAD) * curHole.SlotWidth;
                                    // X and Yadj start from the file position rather than the
                                    // shifted hole, so the Bottom offset for the partner is added
                                    // once, below.
                                    Yadj = curHole.Y + Yadj;

                                    switch (mSquareLocation)
                                    {
                                        case SquareHoleLocation.Centre:
                                            break;
                                        case SquareHoleLocation.Bottom:
                                            phantomHole.X -= 0.5 * hole.Diameter * Math.Sin(curHole.Angle * DEGTORAD);
                                            Yadj += 0.5 * hole.Diameter * Math.Cos(curHole.Angle * DEGTORAD);
                                            break;
                                    }

                                    // At angle 0 with Bottom, the end Y becomes 50 + 0 + 10 = 60,
                                    // matching the shifted start.
                                    phantomHole.Y = ConvertYDimension(Yadj, curHole.Face, currentPiece);
                                    phantomHole.SlotId = slotId;

                                    currentPiece.HoleList.Add(phantomHole);
                                    // The next slot gets a fresh id.
                                    slotId++;
                                    continue;
                                }
                            }

                            // map is a slot
                            hole.IsSlot = true;
                            // A slot with a real diameter is disk drilled at that diameter, with
                            // its end hole one width along the angle: width 50 at angle 0 from X
                            // 150 gives X 200.
                            hole.ToolType = ToolType.DISK_FACE_DRILL;
                            hole.Diameter = curHole.Diameter;
                            hole.SlotLength = curHole.SlotWidth;
                            hole.SlotAngle = curHole.Angle;
                            hole.SlotId = slotId;

                            // creat a hole here
                            currentPiece.HoleList.Add(hole);

                            // create a matching phantom hole
                            var slotEndHole = new Hole(currentPiece);
                            slotEndHole.Face = hole.Face;
                            slotEndHole.Diameter = curHole.Diameter;
                            slotEndHole.IsVirtual = true;
                            slotEndHole.ToolType = ToolType.DISK_FACE_DRILL;
                            // hole.X is still the file X here, since no location shift applies to
                            // this kind of slot.
                            slotEndHole.X = hole.X + Math.Cos(curHole.Angle * DEGTORAD) * curHole.SlotWidth;
                            double slotEndY = Math.Sin(curHole.Angle * DEGTORAD) * curHole.SlotWidth;
                            slotEndY = curHole.Y + slotEndY;
                            slotEndHole.Y = ConvertYDimension(slotEndY, curHole.Face, currentPiece);
                            slotEndHole.SlotId = slotId;

                            currentPiece.HoleList.Add(slotEndHole);

                            slotId++;
                            continue;
                        }

                        // mapped as disk face drilled hole
                        hole.ToolType = ToolType.DISK_FACE_DRILL;
                        // A plain round hole keeps its depth.
                        hole.Depth = curHole.Depth;
                        currentPiece.HoleList.Add(hole);
                        continue;

                    case DstvHole.HoleType.SPOTFACE:

                        // Spot faces, milled spot faces and alignment marks only set their tool
                        // type.
                        hole.ToolType = ToolType.SPOTFACE;
                        currentPiece.HoleList.Add(hole);
                        continue;

                    case DstvHole.HoleType.NOHOLESPOTMILLED:

                        hole.ToolType = ToolType.SPOTFACE_MILLED;
                        currentPiece.HoleList.Add(hole);
                        continue;

                    case DstvHole.HoleType.ALIGN:

                        hole.ToolType = ToolType.ALIGNMENT;
                        currentPiece.HoleList.Add(hole);
                        continue;
                    case DstvHole.HoleType.COUNTER:

                        // A countersink carries its depth, head diameter and sink angle.
                        hole.ToolType = ToolType.COUNTERSINK;
                        hole.Depth = curHole.Depth;
                        hole.HeadDiameter = curHole.HeadDiameter;
                        hole.CounterSunkAngle = curHole.CounterSunkAngle;
                        currentPiece.HoleList.Add(hole);
                        continue;
                    case DstvHole.HoleType.BUTTON:

                        // A button keeps its depth.
                        hole.ToolType = ToolType.BUTTON;
                        hole.Depth = curHole.Depth;
                        currentPiece.HoleList.Add(hole);
                        continue;
                    default:
                        // Any other hole type adds nothing to the piece.
                        continue;
                }
            }
        }

        private double ConvertYDimension(double value, Face face, Piece currentPiece)
        {
            // Returns the value unchanged for every face and piece, so mapped Y values equal the
            // file values.
            return value;
        }

        // finds block starting from current line going down
        private bool GetNextBlock(string blockName)
        {
            bool blockFound = false;

            // The match is exact and case-sensitive against the trimmed line. The search starts at
            // the current line, so a line already positioned on a block name matches again. A
            // block name on the last line opens no block: nothing follows it to read.
            while (!blockFound && CurrentLineNumber < this.mLines.Count - 1)
            {
                // On a match the method returns without advancing, so the caller's next
                // GetNextLineNumber steps onto the first data line after the block name.
                if (string.Compare(this.mLines[this.mCurrentLine], blockName) == 0)
                {
                    blockFound = true;
                    break;
                }
                else { CurrentLineNumber += 1; }
            }

            return blockFound;
        }

        /// <summary>Gets next block in list of blocks to search</summary>
        private bool GetNextBlock(List<string> blockNames)
        {
            bool blockFound = false;

            // Same search as the single-name overload. It stops at the first line equal to any
            // listed name, case-sensitively and without advancing, and never matches on the last
            // line.
            while (!blockFound && CurrentLineNumber < this.mLines.Count - 1)
            {
                foreach (string blockName in blockNames)
                {
                    bool foundBlock = (string.Compare(this.mLines[this.mCurrentLine], blockName) == 0);
                    if (foundBlock) { return true; }
                }

                CurrentLineNumber += 1;
            }

            return blockFound;
        }
    }
}
