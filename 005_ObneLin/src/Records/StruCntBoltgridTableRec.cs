/*
 * Holds a bolt grid whose row and column spacings may each differ, kept as lists of gaps between
 * neighbouring lines. Counts are derived: Rows and Columns are the gap count plus one, and Height
 * and Width sum the gaps. ReadRecord rebuilds both lists from the stream, where each list is
 * preceded by its line count, and WriteRecord writes that count back as Rows or Columns so the two
 * stay in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObneLin.Entities;

namespace ObneLin.Records
{
    public class StruCntBoltgridTableRec : StruCntRecord
    {
        #region Attributes

        private StruCntBolt m_Bolt;
        private StruCntHole m_Hole;
        private int m_TypeLayout;
        private IList<double> m_DistRows;
        private IList<double> m_DistColumns;
        private double m_Dy;
        private double m_Dx;

        #endregion

        #region Constructors

        public StruCntBoltgridTableRec()
        {
            m_Bolt = new StruCntBolt();
            m_Hole = new StruCntHole();
            m_DistRows = new List<double>();
            m_DistColumns = new List<double>();
            m_Dy = m_Dx = 0.0;
            // -1 marks a layout type not set yet; nothing here interprets the value.
            m_TypeLayout = -1;
        }

        #endregion

        #region Properties

        public StruCntBolt Bolt { get { return m_Bolt; } set { m_Bolt = value; } }
        internal StruCntHole Hole { get { return m_Hole; } set { m_Hole = value; } }
        public int TypeLayout { get { return m_TypeLayout; } set { m_TypeLayout = value; } }
        /// <summary>
        /// Returns the live list, so callers that add to it change the record; after AddRows or
        /// ReadRecord swaps in a new list, a reference taken earlier no longer tracks the record.
        /// </summary>
        public IList<double> DistRows { get { return m_DistRows; } }
        /// <summary>
        /// Three gaps mean four rows; an empty list still reports one row.
        /// </summary>
        public int Rows { get { return m_DistRows.Count + 1; } }
        public double Row(int index)
        { 
            // An index outside the gaps yields 0.0 instead of throwing, e.g. Row(3) on a three-gap
            // list.
            if(index < 0 || index >= m_DistRows.Count )
                return 0.0;
            return m_DistRows[index];
        }
        public void AddRow(double distance) { m_DistRows.Add( distance);  }

        public void AddRows(IList<double> list) {
            // Copies the caller's list, so later changes to that list do not reach this record.
            m_DistRows = new List<double>(list);
        }

        public IList<double> DistColumns { get { return m_DistColumns; } }
        public int Columns { get { return m_DistColumns.Count + 1; } }
        public double Column(int index)
        {
            if (index < 0 || index >= m_DistColumns.Count)
                return 0.0;
            return m_DistColumns[index];
        }
        public void AddColumn(double distance) { m_DistColumns.Add(distance); }
        public void AddColumns(IList<double> list)
        {
            m_DistColumns = new List<double>(list);
        }        

        public double Height {
            get {
                // Gaps 50, 75, 50 sum to 175; an empty list gives 0.
                double dist = 0;
                for (int i = 0; i < m_DistRows.Count; i++)
                    dist = dist + m_DistRows[i];
                return dist;
            }
        }
        public double Width
        {
            get
            {
                double dist = 0;
                for (int i = 0; i < m_DistColumns.Count; i++)
                    dist = dist + m_DistColumns[i];
                return dist;
            }
        }
        public double Dy { get { return m_Dy; } set { m_Dy = value; } }
        public double Dx { get { return m_Dx; } set { m_Dx = value; } }
        #endregion

        #region StruCntRecord Members

        public override string KeyWord
        {
            get { return "BOLTGRIDTABLE"; }
        }

        public override string Version
        {
            get { return "2.0"; }
        }

        protected override void ReadRecord(StreamReader sr)
        {
            TypeLayout = StruCntReaderWriter.ReadLineInt(sr);
            // Fresh lists drop any gaps already held, so reading twice never appends to old data.
            m_DistRows = new List<double>();
            m_DistColumns = new List<double>();
            int i;
            double dist;

            Bolt.Read(sr);
            // The stream stores the row count, not the gap count, so a count of i is followed by i
            // - 1 distances; a count of 0 or 1 reads none.
            i = StruCntReaderWriter.ReadLineInt(sr);
            for (int j = 1; j < i; j++)
            {
                dist = StruCntReaderWriter.ReadLineDouble(sr);
                m_DistRows.Add(dist);
            }

            i = StruCntReaderWriter.ReadLineInt(sr);
            for (int j = 1; j < i; j++)
            {
                dist = StruCntReaderWriter.ReadLineDouble(sr);
                m_DistColumns.Add(dist);
            }

            Dy = StruCntReaderWriter.ReadLineDouble(sr);
            Dx = StruCntReaderWriter.ReadLineDouble(sr);
            // The hole is read last, after the offsets; WriteRecord keeps that same order.
            Hole.Read(sr);
        }

        protected override void WriteRecord(StreamWriter sw)
        {
            sw.WriteLine(TypeLayout);
            Bolt.Write(sw);
            // Writes Count + 1, the value ReadRecord expects before the gaps: two gaps write 3,
            // and reading 3 loops for j = 1 and 2.
            sw.WriteLine(Rows);
            for (int i = 0; i < m_DistRows.Count; i++)
            {
                sw.WriteLine(m_DistRows[i]);
            }
            sw.WriteLine(Columns);
            for (int i = 0; i < m_DistColumns.Count; i++)
            {
                sw.WriteLine(m_DistColumns[i]);
            }
            sw.WriteLine(Dy);
            sw.WriteLine(Dx);
            Hole.Write(sw);
        }


        #endregion

    }
}
