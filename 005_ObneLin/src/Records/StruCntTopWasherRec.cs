/*
 * Holds a top washer: a presence flag kept as a 0/1 integer, the values Tw and Dw, a grade and a
 * weld. ReadRecord and WriteRecord move the fields in the same fixed order with the weld last, and
 * at version 1.0 there is no layout branching.
 */
using System;
using System.IO;
using ObneLin.Entities;
namespace ObneLin.Records
{   
    public class StruCntTopWasherRec : StruCntRecord
    {        
        public StruCntTopWasherRec()
        {
            m_Present = 0;            
            // The weld is created here because ReadRecord reads into the existing object instead
            // of creating one.
            m_Weld = new StruCntWeld();
            m_Tw = m_Dw = 0;
            m_Grade = "null";
        }
        
       
        //Properties
        public StruCntWeld Weld
        {
            get { return m_Weld; }
            set { m_Weld = value; }
        }       
        public double Tw
        {
            get { return m_Tw; }
            set { m_Tw = value; }
        }
        public double Dw
        {
            get { return m_Dw; }
            set { m_Dw = value; }
        }
        public string Grade
        {
            get { return m_Grade; }
            set { m_Grade = value; }
        }
        public Boolean Present
        {
            // Only a stored 1 counts as present; any other integer read from a stream gives false.
            get { return (m_Present == 1); }
            set { m_Present = (value == true) ? 1 : 0; }
        }

        //IStruCntRecord implementation
        public override string KeyWord
        {
            get { return "WASHER"; }
        }
        public override string Version
        {
            get { return "1.0"; }
        }
        //IStruCntRecord Members
        protected override void ReadRecord(StreamReader sr)
        {
            m_Present = StruCntReaderWriter.ReadLineInt(sr);
            Tw = StruCntReaderWriter.ReadLineDouble(sr);
            Dw = StruCntReaderWriter.ReadLineDouble(sr);
            Grade = sr.ReadLine();
            // The grade is upper-cased on read, so it is written back in upper case.
            Grade = Grade.ToUpper();
            Weld.Read(sr);
        }
        protected override void WriteRecord(StreamWriter sw)
        {
            sw.WriteLine(m_Present);
            sw.WriteLine(Tw);
            sw.WriteLine(Dw);
            sw.WriteLine(Grade);
            Weld.Write(sw);
        }

        //Internal members
        private StruCntWeld m_Weld;
        private double m_Tw;
        private double m_Dw;
        private string m_Grade;
        private int m_Present;
    }
}
