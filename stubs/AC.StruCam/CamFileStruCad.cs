// Stand-in for the CAM file reader of the outside steel CAM library (AC.StruCam.IO). Only what its
// caller (007 DSTVXML) relies on is read: the labelled first line (contract, revision = drawing,
// mark), quantity on line 6, item (section) name on line 8, grade on line 10, and the table after
// the "X-ABS" header line, whose rows with "s" in the second field are scribe positions. The
// table's fields are split by spaces in the older layout and by commas in the newer one (version 30).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace AC.StruCam.IO
{
    public class CamFileStruCad
    {
        private const int VERSION_SPACES = 11;
        private const int VERSION_COMMAS = 30;

        private List<string> mLines = new List<string>();

        public void Load(string fileName)
        {
            mLines = File.ReadAllLines(fileName).ToList();
            if (mLines.Count == 0 || !mLines[0].Contains("Contract : "))
            {
                throw new InvalidDataException("No CAM header line in " + fileName);
            }
        }

        public void Process(Piece piece)
        {
            string head = mLines[0];
            piece.Contract = Label(head, "Contract : ");
            piece.DrawingIdentification = Label(head, "Revision : ");
            piece.Mark = Label(head, "Mark : ");
            piece.Quantity = int.TryParse(Line(6), NumberStyles.Integer, CultureInfo.InvariantCulture, out int quantity) ? quantity : 0;
            piece.Section = new Section(string.Empty) { StockSize = Line(8) };
            piece.Grade = Line(10);

            int table = mLines.FindIndex(l => l.Contains("X-ABS"));
            char separator = table >= 0 && mLines[table].Contains(",") ? ',' : ' ';
            piece.Version = separator == ',' ? VERSION_COMMAS : VERSION_SPACES;
            for (int i = table + 1; table >= 0 && i < mLines.Count; i++)
            {
                string[] fields = mLines[i].Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length > 1 && fields[1].Trim() == "s"
                    && double.TryParse(fields[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double x))
                {
                    piece.Fittings.Add(new Fitting { X = x, MarkName = string.Empty });
                }
            }
        }

        private string Line(int index) => index < mLines.Count ? mLines[index].Trim() : string.Empty;

        private static string Label(string line, string label)
        {
            int at = line.IndexOf(label, StringComparison.Ordinal);
            return at < 0 ? string.Empty : line.Substring(at + label.Length).Split(' ')[0].Trim();
        }
    }
}
