/*
 * Holds the concrete support data of a connection and moves it between a stream and its fields:
 * two flags kept as 0/1 integers, a yield value and four A values. The base record type drives
 * reading and writing through the ReadRecord and WriteRecord overrides, and ReadedVersion tells
 * ReadRecord which layout the stream holds. Writing always uses the current 1.1 layout, so a
 * record read from a 1.0 stream gets the cracked flag appended when it is written back.
 */
using System;
using System.IO;
using ObneLin.Entities;
namespace ObneLin.Records
{
    public class StruCntConcreteRec : StruCntRecord
    {
        public StruCntConcreteRec()
        {
            m_IsCracked = 0;
            m_SupportingSurfaceEqualsPlate = 0;
            m_Fy = m_A1 = m_A2 = m_A3 = m_A4 = 0;
        }
        //Properties
        public double Fy
        {
            get { return m_Fy; }
            set { m_Fy = value; }
        }
        public double A1
        {
            get { return m_A1; }
            set { m_A1 = value; }
        }
        public double A2
        {
            get { return m_A2; }
            set { m_A2 = value; }
        }
        public double A3
        {
            get { return m_A3; }
            set { m_A3 = value; }
        }
        public double A4
        {
            get { return m_A4; }
            set { m_A4 = value; }
        }
        public Boolean SupportingSurfaceEqualsPlate
        {
            // Only a stored 1 reads as true; any other integer taken from a stream, such as 2,
            // reads as false.
            get { return (m_SupportingSurfaceEqualsPlate == 1); }
            set { m_SupportingSurfaceEqualsPlate = (value == true) ? 1 : 0; }
        }

        public Boolean IsCracked {
            get { return (m_IsCracked == 1); }
            set { m_IsCracked = (value == true) ? 1 : 0; }
        }

        //IStruCntRecord Implementation
        public override string KeyWord
        {
            get { return "CONCRETE"; }
        }
        public override string Version
        {
            get { return "1.1"; }
        }
        protected override void ReadRecord(StreamReader sr)
        {
            m_SupportingSurfaceEqualsPlate = StruCntReaderWriter.ReadLineInt(sr);
            Fy = StruCntReaderWriter.ReadLineDouble(sr);
            A1 = StruCntReaderWriter.ReadLineDouble(sr);
            A2 = StruCntReaderWriter.ReadLineDouble(sr);
            A3 = StruCntReaderWriter.ReadLineDouble(sr);
            A4 = StruCntReaderWriter.ReadLineDouble(sr);
            // The cracked flag exists only in streams above version 1.0; for a 1.0 stream it keeps
            // its current value, which is 0 on a fresh record.
            if (ReadedVersion() > 1.0)
                m_IsCracked = StruCntReaderWriter.ReadLineInt(sr);
        }
        protected override void WriteRecord(StreamWriter sw)
        {
            sw.WriteLine(m_SupportingSurfaceEqualsPlate);
            sw.WriteLine(Fy);
            sw.WriteLine(A1);
            sw.WriteLine(A2);
            sw.WriteLine(A3);
            sw.WriteLine(A4);
            // Written unconditionally, matching the 1.1 layout that ReadRecord expects when the
            // version is above 1.0.
            sw.WriteLine(m_IsCracked);
        }

        //Internal members
        private double m_Fy;
        private double m_A1;
        private double m_A2;
        private double m_A3;
        private double m_A4;
        private int m_SupportingSurfaceEqualsPlate;
        private int m_IsCracked;
    }
}
