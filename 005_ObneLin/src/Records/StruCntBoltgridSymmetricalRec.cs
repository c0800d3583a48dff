/*
 * Holds a regular bolt grid with one row spacing and one column spacing, and moves it to and from
 * a stream with one value per line. ReadRecord accepts older data by testing ReadedVersion(): the
 * bolt reader changes after 1.0, the cross offsets exist only after 1.1, and older data has its
 * spacings and Dy/Dx swapped on load. WriteRecord always emits the newest layout, so data read at
 * an older version is saved back in the current form.
 */
using System;
using ObneLin.Entities;
using System.IO;

namespace ObneLin.Records
{
    public class StruCntBoltgridSymmetricalRec : StruCntRecord
    {
        #region Attributes

        private StruCntBolt m_Bolt;
        private StruCntHole m_Hole;
        private int m_Rows;
        private int m_Columns;
        private double m_DistRows;
        private double m_DistColumns;
        private double m_Dy;
        private double m_Dx;
        private double m_DyCross;
        private double m_DxCross;

        #endregion

        #region Constructors

        public StruCntBoltgridSymmetricalRec()
        {
            m_Bolt = new StruCntBolt();
            m_Hole = new StruCntHole();
            m_DistColumns = m_DistRows = m_Dx = m_Dy = m_DxCross = m_DyCross = 0.0;
            m_Rows = m_Columns = 0;
        }

        #endregion

        #region Properties

        public StruCntBolt Bolt { get { return m_Bolt; } set { m_Bolt = value; } }
        internal StruCntHole Hole { get { return m_Hole; } set { m_Hole = value; } }
        
        public int Rows { get { return m_Rows; } set { m_Rows = value; } }
        public int Columns { get { return m_Columns; } set { m_Columns = value; } }
        public double DistRows { get { return m_DistRows; } set { m_DistRows = value; } }
        public double DistColumns { get { return m_DistColumns; } set { m_DistColumns = value; } }
        /// <summary>
        /// Span between the outer rows: 4 rows 75 apart give (4 - 1) * 75 = 225; a single row gives
        /// 0. Width works the same way with columns.
        /// </summary>
        public double Height { get { return (m_Rows - 1) * m_DistRows; } }
        public double Width { get { return (m_Columns - 1) * m_DistColumns; } }
        public double Dy { get { return m_Dy; } set { m_Dy = value; } }
        public double Dx { get { return m_Dx; } set { m_Dx = value; } }
        public double DyCross { get { return m_DyCross; } set { m_DyCross = value; } }
        public double DxCross { get { return m_DxCross; } set { m_DxCross = value; } }
        #endregion

        
        #region StruCntRecord Members

        public override string KeyWord
        {
            get { return "BOLTGRIDSYMMETRIC"; }
        }

        public override string Version
        {
            get { return "2.0"; }
        }

        protected override void ReadRecord(StreamReader sr)
        {
            // Data at 1.0 or older goes through Bolt.ReadNoDesignation, newer data through
            // Bolt.Read; WriteRecord always uses Bolt.Write.
            if (ReadedVersion() > 1.0)
                Bolt.Read(sr);
            else
                Bolt.ReadNoDesignation(sr);
            Rows = StruCntReaderWriter.ReadLineInt(sr);
            Columns = StruCntReaderWriter.ReadLineInt(sr);
            DistRows = StruCntReaderWriter.ReadLineDouble(sr);
            DistColumns = StruCntReaderWriter.ReadLineDouble(sr);
            Hole.Read(sr);
            Dy = StruCntReaderWriter.ReadLineDouble(sr);
            Dx = StruCntReaderWriter.ReadLineDouble(sr);
            // Only data newer than 1.1 holds the two cross offsets; for older data DyCross and
            // DxCross keep their current values (0.0 on a new record) and the spacings are swapped
            // instead.
            if (ReadedVersion() > 1.1)
            {
                DyCross = StruCntReaderWriter.ReadLineDouble(sr);
                DxCross = StruCntReaderWriter.ReadLineDouble(sr);
            }
            else
            {
                //invertir dx y dy
                double iToChange = DistRows;
                // A 1.1 record read as DistRows 60, DistColumns 90 ends up with DistRows 90 and
                // DistColumns 60.
                DistRows = DistColumns;
                DistColumns = iToChange;

                iToChange = Dy;
                Dy = Dx;
                Dx = iToChange;
            }
        }

        protected override void WriteRecord(StreamWriter sw)
        {
            // Lines carry no labels, so this order must stay aligned with the newest branch of
            // ReadRecord.
            Bolt.Write(sw);
            sw.WriteLine(Rows);
            sw.WriteLine(Columns);
            sw.WriteLine(DistRows);
            sw.WriteLine(DistColumns);
            Hole.Write(sw);
            sw.WriteLine(Dy);
            sw.WriteLine(Dx);
            sw.WriteLine(DyCross);
            sw.WriteLine(DxCross);
        }


        #endregion

    }
}
