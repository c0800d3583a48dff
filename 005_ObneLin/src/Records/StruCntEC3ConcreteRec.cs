/*
 * Holds the EC3 concrete data: a grade text, a foundation-data flag kept as a 0/1 integer and
 * three values Hf, Bf and Df. ReadRecord and WriteRecord move the fields in one fixed order with
 * no version branching, so the line order in both methods must stay identical.
 */
using System;
using System.IO;
using ObneLin.Entities;
namespace ObneLin.Records
{    
    public class StruCntEC3ConcreteRec : StruCntRecord
    {        
        public StruCntEC3ConcreteRec()
        {
            // Grade starts as the four-letter text "null", not a null reference, so a fresh record
            // writes that text.
            m_Grade = "null";
            m_HasFoundationData = 0;
            m_Hf = m_Bf =  m_Df = 0;
        }
       
        //Propeties
        public string Grade
        {
            get{ return this.m_Grade;}
            set { m_Grade = value; }
        }
        public Boolean HasFoundationData
        {
            get { return (m_HasFoundationData == 1); }
            set { m_HasFoundationData = (value == true) ? (1) : (0); }
        }
        public double Hf
        {
            get { return this.m_Hf;}
            set { m_Hf = value; }
        }
        public double Bf
        {
            get{ return m_Bf;}
            set { m_Bf = value; }
        }
        public double Df
        {
            get { return this.m_Df;}
            set { m_Df = value; }
        }
        //IStruCntRecord interface
        public override string KeyWord
        {
            get { return "EC3_CONCRETE"; }
        }
        public override string Version
        {
            get { return "2.0"; }
        }
        protected override void ReadRecord(StreamReader sr)
        {
            Grade = sr.ReadLine() ; 
            // The grade is upper-cased on read, so it is written back in upper case; at end of
            // stream ReadLine returns null and ToUpper then throws.
            Grade = Grade.ToUpper();
            m_HasFoundationData = StruCntReaderWriter.ReadLineInt(sr);
            Hf = StruCntReaderWriter.ReadLineDouble(sr);
            Bf = StruCntReaderWriter.ReadLineDouble(sr);
            Df = StruCntReaderWriter.ReadLineDouble(sr);
        }
        protected override void WriteRecord(StreamWriter sw)
        {
            sw.WriteLine(Grade);
            sw.WriteLine(m_HasFoundationData);
            sw.WriteLine(Hf);
            sw.WriteLine(Bf);
            sw.WriteLine(Df);                   
        }

        //Internal members
        private string m_Grade;
        private int m_HasFoundationData;
        private double m_Hf;
        private double m_Bf;
        private double m_Df;
    }
}
