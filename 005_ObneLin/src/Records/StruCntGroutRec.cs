/*
 * Holds a grout grade and a grout thickness and moves them through the base record's read and
 * write hooks, one line each, grade first.
 */
using System;
using System.IO;
namespace ObneLin.Records
{
    public class StruCntGroutRec : StruCntRecord
    {        
        public StruCntGroutRec()
        {
            // Grade starts as the text "null" rather than a null reference.
            m_Grade = "null";
            m_TGrout = 0;
        }
        
        //Properties
        public string Grade
        {
            get { return m_Grade; }
            set { m_Grade = value; }
        }
        public double TGrout
        {
            get { return m_TGrout; }
            set { m_TGrout = value; }
        }
        //IStruCntRecord implementation
        public override string KeyWord
        {
            get { return "GROUT"; }

        }
        public override string Version
        {
            get { return "2.0"; }
        }
        //IStruCntRecord Members
        protected override void ReadRecord(StreamReader sr)
        {
            Grade = sr.ReadLine();
            // The grade is upper-cased on read; at end of stream ReadLine returns null and ToUpper
            // then throws a NullReferenceException.
            Grade = Grade.ToUpper();
            TGrout = StruCntReaderWriter.ReadLineDouble(sr);

        }
        protected override void WriteRecord(StreamWriter sw)
        {
            sw.WriteLine(Grade);
            sw.WriteLine(TGrout);
        }

        //Internal members
        private string m_Grade;
        private double m_TGrout;
    }
}
