/*
 * Holds one rib plate record and turns it into a text record with one value per line. The record
 * keeps a side category, a presence flag, the plate size and grade, two sets of weld data, and a
 * map from bolt row to distance. ReadRecord must read the lines in exactly the order that
 * WriteRecord writes them, because no line says which value it holds. Numbers go through
 * StruCntReaderWriter, so a missing trailing line reads as 0 instead of failing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObneLin.Records
{
    public class StruCntRibPlateRec : StruCntRecord
    {
        private RIB_BACKING_PLATE_CATEGORY m_Category;
        /// <summary>
        /// Kept as an int so it is written as 1 or 0. Present is true only for 1, so any other
        /// value read from a file counts as absent.
        /// </summary>
        private int m_Present;

        private double m_L;
        private double m_W;
        private double m_T;
        private double m_Cl;
        private string m_Grade;

        private string m_SpecW;
        private double m_LegSizeW;
        private WELD_TYPE m_WeldTypeW;

        private string m_SpecF;
        private double m_LegSizeF;
        private WELD_TYPE m_WeldTypeF;

        /// <summary>
        /// Rib positions keyed by bolt row index, each valued by a distance below that row. A bolt
        /// row can hold only one entry.
        /// </summary>
        private IDictionary<int, double> m_List;

        /// <summary>
        /// The three offset lists start as null and are only stored and handed back. They are not
        /// part of the written record, so they do not survive a write followed by a read.
        /// </summary>
        private IList<double> m_YOffsets = null;
        private IList<double> m_WebOffsetsFront = null;
        private IList<double> m_WebOffsetsBack = null;

        public StruCntRibPlateRec(RIB_BACKING_PLATE_CATEGORY category)
            : base()
        {
            m_Category = category;

            m_Present = 0;

            // Text fields start as the literal string "null", not a null reference, so a fresh
            // record still writes a line for each of them.
            m_Grade = "null";
            m_L = m_W = m_T = m_Cl = 0.0;

            m_SpecW = m_SpecF = "null";
            m_LegSizeF = m_LegSizeW = 0.0;
            // Both welds start as FILLET, which is not the enum's zero value GROOVE.
            m_WeldTypeW = m_WeldTypeF = WELD_TYPE.FILLET;

            m_List = new Dictionary<int, double>();
        }
        #region Properties

        public RIB_BACKING_PLATE_CATEGORY Category
        {
            get { return m_Category; }
            set { m_Category = value; }
        }

        public bool Present
        {
            get { return m_Present == 1; }
            set { m_Present = value ? 1 : 0; }
        }

        public System.Collections.Generic.IList<double> YOffsets
        {
            get { return m_YOffsets; }
            set { m_YOffsets = value; }
        }
        public System.Collections.Generic.IList<double> WebOffsetsFront
        {
            get { return m_WebOffsetsFront; }
            set { m_WebOffsetsFront = value; }
        }
        public System.Collections.Generic.IList<double> WebOffsetsBack
        {
            get { return m_WebOffsetsBack; }
            set { m_WebOffsetsBack = value; }
        }

        public double Length
        {
            get { return m_L; }
            set { m_L = value; }
        }
        public double Width
        {
            get { return m_W; }
            set { m_W = value; }
        }
        public double Thickness
        {
            get { return m_T; }
            set { m_T = value; }
        }
        public double Cl
        {
            get { return m_Cl; }
            set { m_Cl = value; }
        }
        public string Grade
        {
            get { return m_Grade; }
            set { m_Grade = value; }
        }

        public string SpecW
        {
            get { return m_SpecW; }
            set { m_SpecW = value; }
        }
        public double LegSizeW
        {
            get { return m_LegSizeW; }
            set { m_LegSizeW = value; }
        }
        public WELD_TYPE WeldTypeW
        {
            get { return m_WeldTypeW; }
            set { m_WeldTypeW = value; }
        }
        public string SpecF
        {
            get { return m_SpecF; }
            set { m_SpecF = value; }
        }
        public double LegSizeF
        {
            get { return m_LegSizeF; }
            set { m_LegSizeF = value; }
        }
        public WELD_TYPE WeldTypeF
        {
            get { return m_WeldTypeF; }
            set { m_WeldTypeF = value; }
        }
        public IDictionary<int, double> List
        {
            get
            {
                // Recreates an empty map if the field is null. Count reads the field directly, and
                // it stays non-null because the constructor, ReadRecord and AddRibs all assign it.
                if (m_List == null) m_List = new Dictionary<int, double>();
                return m_List;
            }
        }
        public int Count
        {
            get { return m_List.Count; }
        }
        public void AddRib(int belowBoltRow, double distBelow)
        {
            // Dictionary.Add throws ArgumentException when this bolt row already has a rib.
            m_List.Add(belowBoltRow, distBelow);
        }
        public void AddRibs(IDictionary<int, double> list)
        {
            // Copies the entries into a new map, so later changes to the caller's dictionary do
            // not reach this record. A null argument throws and leaves the old map in place.
            m_List = new Dictionary<int, double>(list);
        }
        #endregion

        #region IStruCntRecord Members

        public override string KeyWord
        {
            // The keyword follows the current category, so changing Category changes which keyword
            // the record reports.
            get { return GetKeyWord(m_Category); }
        }

        public override string Version
        {
            get { return "1.0"; }
        }

        #endregion

        #region IStruCntSerializable Members

        protected override void ReadRecord(System.IO.StreamReader sr)
        {
            // The category is stored as its enum integer: -1, 0 or 1. Any other integer is still
            // cast, and KeyWord then reports the undefined keyword.
            m_Category = (RIB_BACKING_PLATE_CATEGORY)StruCntReaderWriter.ReadLineInt(sr);
            m_Present = StruCntReaderWriter.ReadLineInt(sr);

            // String fields are raw lines. At the end of the stream ReadLine gives null here,
            // while the numeric readers give 0.
            m_Grade = sr.ReadLine();
            m_L = StruCntReaderWriter.ReadLineDouble(sr);
            m_W = StruCntReaderWriter.ReadLineDouble(sr);
            m_T = StruCntReaderWriter.ReadLineDouble(sr);
            m_Cl = StruCntReaderWriter.ReadLineDouble(sr);

            m_SpecW = sr.ReadLine();
            m_LegSizeW = StruCntReaderWriter.ReadLineDouble(sr);

            m_SpecF = sr.ReadLine();
            m_LegSizeF = StruCntReaderWriter.ReadLineDouble(sr);

            // The weld types come after both leg sizes, not next to their specs. WriteRecord must
            // keep this same order.
            m_WeldTypeW = (WELD_TYPE)StruCntReaderWriter.ReadLineInt(sr);
            m_WeldTypeF = (WELD_TYPE)StruCntReaderWriter.ReadLineInt(sr);

            int nrRows = StruCntReaderWriter.ReadLineInt(sr);
            // A fresh map drops any ribs already held, so reading replaces the ribs instead of
            // merging them.
            m_List = new Dictionary<int, double>();

            for (int i = 0; i < nrRows; i++)
            {
                int index = StruCntReaderWriter.ReadLineInt(sr);
                double dist = StruCntReaderWriter.ReadLineDouble(sr);
                // A bolt row index that appears twice in the file makes Add throw.
                List.Add(index, dist);
            }

        }

        protected override void WriteRecord(System.IO.StreamWriter sw)
        {
            // The doubles below must use the decimal separator that the readers parse, and
            // StruCntStreamWriter supplies that separator.
            sw.WriteLine((int)m_Category);
            sw.WriteLine(m_Present);

            sw.WriteLine(m_Grade);
            sw.WriteLine(m_L);
            sw.WriteLine(m_W);
            sw.WriteLine(m_T);
            sw.WriteLine(m_Cl);

            sw.WriteLine(m_SpecW);
            sw.WriteLine(m_LegSizeW);

            sw.WriteLine(m_SpecF);
            sw.WriteLine(m_LegSizeF);

            sw.WriteLine((int)m_WeldTypeW);
            sw.WriteLine((int)m_WeldTypeF);

            // The count goes first so ReadRecord knows how many pairs follow. For ribs {2: 50, 3:
            // 75.5} the tail is 2, 2, 50, 3, 75.5, each on its own line, in the map's enumeration
            // order.
            sw.WriteLine(List.Count);
            foreach (int key in List.Keys)
            {
                sw.WriteLine(key);
                sw.WriteLine(List[key]);
            }

        }
        public static string GetKeyWord(RIB_BACKING_PLATE_CATEGORY category)
        {
            // Undefined and any value outside the enum both give RIB_PLATE_UNDEFINED.
            switch (category)
            {
                case RIB_BACKING_PLATE_CATEGORY.Undefined:
                    return "RIB_PLATE_UNDEFINED";
                case RIB_BACKING_PLATE_CATEGORY.Left:
                    return "RIB_PLATE_LEFT";
                case RIB_BACKING_PLATE_CATEGORY.Right:
                    return "RIB_PLATE_RIGHT";
                default:
                    return "RIB_PLATE_UNDEFINED";
            }
        }
        #endregion

    }
}
