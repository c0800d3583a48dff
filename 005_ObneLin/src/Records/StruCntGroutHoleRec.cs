/*
 * Holds grout hole settings as five plain numbers written one per line. ReadRecord takes four
 * values at every version and reads Side only when ReadedVersion() exceeds 2.0; WriteRecord always
 * writes Side, producing the 2.1 layout.
 */
using System;
using ObneLin.Entities;
using System.IO;

namespace ObneLin.Records
{
    public class StruCntGroutHoleRec : StruCntRecord
    {
        #region Attributes

        /// <summary>
        /// Type and Side are raw integers; no enumeration constrains their values here.
        /// </summary>
        private int m_Type;
        private double m_Diameter;
        private double m_CrossCenter;
        private double m_Offset;
        private int m_Side;

        #endregion

        #region Constructors

        public StruCntGroutHoleRec()
        {
            m_Type = 0;
            m_Side = 0;
            m_Offset = m_CrossCenter = m_Diameter = 0.0;
        }

        #endregion

        #region Properties

        public int Type { get { return m_Type; } set { m_Type = value; } }
        public double Diameter { get { return m_Diameter; } set { m_Diameter = value; } }
        public double CrossCenter { get { return m_CrossCenter; } set { m_CrossCenter = value; } }
        public double Offset { get { return m_Offset; } set { m_Offset = value; } }
        public int Side { get { return m_Side; } set { m_Side = value; } }

        #endregion

        #region StruCntRecord Members

        public override string KeyWord
        {
            get { return "GROUTHOLES"; }
        }

        public override string Version
        {
            get { return "2.1"; }
        }

        protected override void ReadRecord(StreamReader sr)
        {
            Type = StruCntReaderWriter.ReadLineInt(sr);
            Diameter = StruCntReaderWriter.ReadLineDouble(sr);
            CrossCenter = StruCntReaderWriter.ReadLineDouble(sr);
            Offset = StruCntReaderWriter.ReadLineDouble(sr);
            // For 2.0 data and older, Side keeps whatever it held, 0 on a freshly constructed
            // record.
            if (ReadedVersion() > 2.0)
                Side = StruCntReaderWriter.ReadLineInt(sr);
        }

        protected override void WriteRecord(StreamWriter sw)
        {
            // Order must match ReadRecord exactly, since lines carry no labels.
            sw.WriteLine(Type);
            sw.WriteLine(Diameter);
            sw.WriteLine(CrossCenter);
            sw.WriteLine(Offset);
            sw.WriteLine(Side);     // version 2.1 added
        }


        #endregion

    }
}
