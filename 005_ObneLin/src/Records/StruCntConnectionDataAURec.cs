/*
 * Holds the AU connection values PhiMs_l and PhiMs_r and stores them as two double lines, left
 * first.
 */
using System;
using System.IO;

namespace ObneLin.Records
{
    public class StruCntConnectionDataAURec : StruCntRecord
    {
        double m_phiMs_l;
        double m_phiMs_r;

        public StruCntConnectionDataAURec()
        {
            PhiMs_l = PhiMs_r = 0.0;
        }
        public double PhiMs_l
        {
            get { return m_phiMs_l; }
            set { m_phiMs_l = value; }
        }
        public double PhiMs_r
        {
            get { return m_phiMs_r; }
            set { m_phiMs_r = value; }
        }
        public override string KeyWord{get{return "CONNECTION_DATA_AU";}}
        public override string Version{get{return "2.0";}}
        protected override void ReadRecord(StreamReader sr)
        {
            //read version 1.0
            PhiMs_l = StruCntReaderWriter.ReadLineDouble(sr);
            // Both values are read for every file version, because the layout read here has only
            // these two lines even though the record reports 2.0.
            PhiMs_r = StruCntReaderWriter.ReadLineDouble(sr);
        }
        protected override void WriteRecord(StreamWriter sw)
        {
            sw.WriteLine(PhiMs_l);
            sw.WriteLine(PhiMs_r);
        }
    }
}
