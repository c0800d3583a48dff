/*
 * Holds an end bolt grid: bolt and hole objects, a layout type, row and column counts and five
 * spacing values, and reads or writes them through the base record's ReadRecord and WriteRecord
 * hooks. ReadRecord picks the field order by the stream's version: below 2.0 it hands off to
 * ReadOlderVersions, whose order differs and puts the layout type last; from 2.0 on it reads the
 * order WriteRecord writes. Writing always uses the 2.0 order. The beam-left and beam-right
 * subclasses reuse all of this and change only the keyword.
 */
using System;
using System.IO;
using ObneLin.Entities;
namespace ObneLin.Records
{    
    public class StruCntEndBoltgridAISCRec : StruCntRecord
    {
       
        public StruCntEndBoltgridAISCRec()
        {
            m_Bolt = new StruCntBolt();
            m_Hole = new StruCntHole();
            // A layout of -1 stays in place when a 1.0 or older stream is read, because
            // ReadOlderVersions reads the layout only above 1.0.
            m_TypeLayout = -1;
            m_Rows = m_Columns = 0; 
            m_DistColumns = m_Pf = m_Pb =  m_Dy = m_Dx = 0;
        }
      
        //Properties
        public StruCntBolt Bolt
        {
            get { return m_Bolt; }
            set { m_Bolt = value; }
        }
        internal StruCntHole Hole
        {
            get { return m_Hole; }
            set { m_Hole = value; }
        }
        public int TypeLayout
        {
            get { return m_TypeLayout; }
            set { m_TypeLayout = value; }
        }
        public int Rows
        {
            get { return m_Rows; }
            set { m_Rows = value; }
        }
        public int Columns
        {
            get { return m_Columns; }
            set { m_Columns = value; }
        }
        public double DistColumns
        {
            get { return m_DistColumns; }
            set { m_DistColumns = value; }
        }
        public double Pf
        {
            get { return m_Pf; }
            set { m_Pf = value; }
        }
        public double Pb
        {
            get { return m_Pb; }
            set { m_Pb = value; }
        }
        public double Dy
        {
            get { return m_Dy; }
            set { m_Dy = value; }
        }
        public double Dx
        {
            get { return m_Dx; }
            set { m_Dx = value; }
        }
        //IStruCntRecord implementation
        public override string KeyWord
        {
            // Subclasses override this keyword; the base class itself is stored under this bare
            // prefix.
            get { return "END_BOLTGRID_"; }
        }
        public override string Version
        {
            get { return "2.0"; }
        }
        void ReadOlderVersions(StreamReader sr)
        {
                // Streams above 1.1 carry a bolt designation; 1.1 and older streams use the reader
                // without it.
                if (ReadedVersion() > 1.1)
                    Bolt.Read(sr);
                else
                    Bolt.ReadNoDesignation(sr);
                Rows = StruCntReaderWriter.ReadLineInt(sr);
                Columns = StruCntReaderWriter.ReadLineInt(sr);
                // Older streams hold two column distance values; both are read so the hole data
                // that follows lines up, and the assignment below keeps the first and discards the
                // second.
                double DistColumnsWithEndError = StruCntReaderWriter.ReadLineDouble(sr);
                DistColumns = StruCntReaderWriter.ReadLineDouble(sr);
                DistColumns = DistColumnsWithEndError;
                Hole.Read(sr);
                Pf = StruCntReaderWriter.ReadLineDouble(sr);
                Pb = StruCntReaderWriter.ReadLineDouble(sr);
                Dy = StruCntReaderWriter.ReadLineDouble(sr);
                Dx = StruCntReaderWriter.ReadLineDouble(sr);
                if (ReadedVersion() > 1.0)
                    TypeLayout = StruCntReaderWriter.ReadLineInt(sr);
        }
        //IStruCntRecord Members
        protected override void ReadRecord(StreamReader sr)
        {
            // For example a stream of version 1.5 takes this branch, reads the bolt with its
            // designation, and reads the layout last.
            if (ReadedVersion() < 2.0)
            {
                ReadOlderVersions(sr);
                return;
            }
            else //version 2.0
            {
                TypeLayout = StruCntReaderWriter.ReadLineInt(sr);
                Bolt.Read(sr);
                Rows = StruCntReaderWriter.ReadLineInt(sr);
                Columns = StruCntReaderWriter.ReadLineInt(sr);
                DistColumns = StruCntReaderWriter.ReadLineDouble(sr);
                Pf = StruCntReaderWriter.ReadLineDouble(sr);
                Pb = StruCntReaderWriter.ReadLineDouble(sr);
                Dy = StruCntReaderWriter.ReadLineDouble(sr);
                Dx = StruCntReaderWriter.ReadLineDouble(sr);
                Hole.Read(sr);
            }           
            
        }
        protected override void WriteRecord(StreamWriter sw)
        {
            // The layout type leads here, matching the 2.0 branch of ReadRecord rather than the
            // older order.
            sw.WriteLine(TypeLayout);
            Bolt.Write(sw);
            sw.WriteLine(Rows);
            sw.WriteLine(Columns);
            sw.WriteLine(DistColumns);
            sw.WriteLine(Pf);
            sw.WriteLine(Pb);
            sw.WriteLine(Dy);
            sw.WriteLine(Dx);
            Hole.Write(sw);
        }        

        //Internal members
        private StruCntBolt m_Bolt;
        private StruCntHole m_Hole;
        private int m_TypeLayout;
        private int m_Rows;
        private int m_Columns;
        private double m_DistColumns;
        private double m_Pf;
        private double m_Pb;
        private double m_Dy;
        private double m_Dx;
    }  
    /// <summary>
    /// Uses the parent's fields, order and version; only the keyword differs, so the two beam sides
    /// are told apart in the stream by keyword alone.
    /// </summary>
    public class StruCntEndBoltgridBmLeftRec : StruCntEndBoltgridAISCRec
    {         
        public override string KeyWord
        {
            get { return "END_BOLTGRID_BEAM_LEFT"; }
        }
      
    };
    public class StruCntEndBoltgridBmRightRec : StruCntEndBoltgridAISCRec
    {
        public override string KeyWord
        {
            get { return "END_BOLTGRID_BEAM_RIGHT"; }
        }

    };
}
