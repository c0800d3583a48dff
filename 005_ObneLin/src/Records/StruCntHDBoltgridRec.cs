/*
 * Holds a regular bolt grid plus layout codes and two text values, stored one value per line.
 * ReadRecord and WriteRecord walk the same fixed sequence: layout type, layout, HDSpec, bolt,
 * hole, counts, spacings, offsets and finally Size. No branch depends on ReadedVersion(), so every
 * stored record must carry all these lines. Height and Width are computed from counts and spacings
 * and are never stored.
 */
using System;
using ObneLin.Entities;
using System.IO;

namespace ObneLin.Records
{
    public class StruCntHDBoltgridRec : StruCntRecord
    {
        #region Attributes
        private int m_LayoutType;
        private int m_Layout;

        private StruCntBolt m_Bolt;
        private StruCntHole m_Hole;
        
        private string m_Size;
        private string m_HDSpec;

        private int m_Rows;
        private int m_Columns;
        private double m_DistRows;
        private double m_DistColumns;
        private double m_Dy;
        private double m_Dx;

        #endregion

        #region Constructors

        public StruCntHDBoltgridRec()
        {
            // -1 marks LayoutType and Layout as not chosen; Size stays null until set or read,
            // while HDSpec starts as the text NULL.
            m_LayoutType = -1;
            m_Layout = -1;
            m_Bolt = new StruCntBolt();
            m_Hole = new StruCntHole();
            m_HDSpec = "NULL";
            m_Rows = m_Columns = 0;
            m_DistRows = m_DistColumns = m_Dx = m_Dy = 0.0;
        }

        #endregion

        #region Properties

        public int LayoutType { get { return m_LayoutType; } set { m_LayoutType = value; } }
        public int Layout { get { return m_Layout; } set { m_Layout = value; } }
        public StruCntBolt Bolt { get { return m_Bolt; } set { m_Bolt = value; } }
        internal StruCntHole Hole { get { return m_Hole; } set { m_Hole = value; } }
        public string Size { get { return m_Size; } set { m_Size = value; } }
        public string HDSpec { get { return m_HDSpec; } set { m_HDSpec = value; } }
        public int Rows { get { return m_Rows; } set { m_Rows = value; } }
        public int Columns { get { return m_Columns; } set { m_Columns = value; } }
        public double DistRows { get { return m_DistRows; } set { m_DistRows = value; } }
        public double DistColumns { get { return m_DistColumns; } set { m_DistColumns = value; } }
        public double Dy { get { return m_Dy; } set { m_Dy = value; } }
        public double Dx { get { return m_Dx; } set { m_Dx = value; } }
        /// <summary>
        /// Span across the outer bolts: 3 rows spaced 100 give (3 - 1) * 100 = 200.
        /// </summary>
        public double Height { get { return (m_Rows - 1) * m_DistRows; } }
        public double Width { get { return (m_Columns - 1) * m_DistColumns; } }
        #endregion

        #region StruCntRecord Members

        public override string KeyWord
        {
            get { return "HDBOLTGRID"; }
        }

        public override string Version
        {
            get { return "2.0"; }
        }

        protected override void ReadRecord(StreamReader sr)
        {
            LayoutType = StruCntReaderWriter.ReadLineInt(sr);
            Layout = StruCntReaderWriter.ReadLineInt(sr);
            // Taken as the raw line, not parsed; at end of stream StreamReader.ReadLine returns
            // null.
            HDSpec = sr.ReadLine(); 
            Bolt.Read(sr);
            Hole.Read(sr);
            Rows = StruCntReaderWriter.ReadLineInt(sr);
            Columns = StruCntReaderWriter.ReadLineInt(sr);
            DistRows = StruCntReaderWriter.ReadLineDouble(sr);
            DistColumns = StruCntReaderWriter.ReadLineDouble(sr);
            Dy = StruCntReaderWriter.ReadLineDouble(sr);
            Dx = StruCntReaderWriter.ReadLineDouble(sr);
            // Size is the record's last line, read as raw text like HDSpec.
            Size = sr.ReadLine();           
        }

        protected override void WriteRecord(StreamWriter sw)
        {
            // Order must stay identical to ReadRecord; shifting one line misaligns every value
            // after it.
            sw.WriteLine(LayoutType);
            sw.WriteLine(Layout);
            sw.WriteLine(HDSpec);
            Bolt.Write(sw);
            Hole.Write(sw);
            sw.WriteLine(Rows);
            sw.WriteLine(Columns);
            sw.WriteLine(DistRows);
            sw.WriteLine(DistColumns);
            sw.WriteLine(Dy);
            sw.WriteLine(Dx);
            // A null Size writes an empty line, which reads back as an empty string rather than
            // null.
            sw.WriteLine(Size);
        }


        #endregion

    }
}
