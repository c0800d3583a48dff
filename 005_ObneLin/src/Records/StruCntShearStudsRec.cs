/*
 * Holds shear stud data: a type code, grade, database name, length and the two values EL and ET,
 * plus a count and the stud head, body and weld geometry. ReadRecord reads the first group for
 * every stream and the second only when the stream is above 2.0, while WriteRecord always writes
 * both. A record read from a 2.0 stream is therefore written back in the 2.1 layout with whatever
 * geometry it held, which is zeros for a fresh record.
 */
using System;
using System.IO;
namespace ObneLin.Records
{        
    public class StruCntShearStudsRec : StruCntRecord
    {        
        public StruCntShearStudsRec()
        {
            // All numbers start at zero and texts at the literal "null", so an older stream read
            // into a fresh record leaves the added geometry at zero.
            m_Type = 0;
            m_Grade = "null";
            m_NameDB = "null";
            m_Length = 0;
            m_ET = m_EL = 0;

            m_Count = 0;
            m_TotalHeight = m_HeadHeight = m_HeadDiameter = m_BodyDiameter = 0;
            m_WeldHeight = m_WeldBaseWidth = 0;
        }
       
        //Properties
        public int Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }
        public string Grade
        {
            get { return m_Grade; }
            set { m_Grade = value; }
        }
        public string NameDB
        {
            get { return m_NameDB; }
            set { m_NameDB = value; }
        }
        public double Length
        {
            get { return m_Length; }
            set { m_Length = value; }
        }
        public double EL
        {
            get { return m_EL; }
            set { m_EL = value; }
        }
        public double ET
        {
            get { return m_ET; }
            set { m_ET = value; }
        }

       
        public int Count
        {
            get { return m_Count; }
            set { m_Count = value; }
        }
        public double TotalHeight
        {
            get { return m_TotalHeight; }
            set { m_TotalHeight = value; }
        }
        public double HeadHeight
        {
            get { return m_HeadHeight; }
            set { m_HeadHeight = value; }
        }
        public double HeadDiameter
        {
            get { return m_HeadDiameter; }
            set { m_HeadDiameter = value; }
        }
        public double BodyDiameter
        {
            get { return m_BodyDiameter; }
            set { m_BodyDiameter = value; }
        }
        public double WeldHeight
        {
            get { return m_WeldHeight; }
            set { m_WeldHeight = value; }
        }
        public double WeldBaseWidth
        {
            get { return m_WeldBaseWidth; }
            set { m_WeldBaseWidth = value; }
        }
        //IStruCntRecord implementation
        public override string KeyWord
        {
            get { return "SHEAR_STUDS"; }
        }
        public override string Version
        {
            get { return "2.1"; }
        }
        //IStruCntRecord Members
        protected override void ReadRecord(StreamReader sr)
        {
            m_Type = StruCntReaderWriter.ReadLineInt(sr);
            Grade = sr.ReadLine();
            // Grade is upper-cased, NameDB is kept as read; ReadLine returns null at end of
            // stream, and ToUpper then throws.
            Grade = Grade.ToUpper();
            NameDB = sr.ReadLine();
            Length = StruCntReaderWriter.ReadLineDouble(sr);
            // EL is read before ET, and WriteRecord keeps the same order; swapping either side
            // would exchange the two values.
            EL = StruCntReaderWriter.ReadLineDouble(sr);
            ET = StruCntReaderWriter.ReadLineDouble(sr);

            // For example a stream marked 2.0 ends after ET, so the seven geometry lines must not
            // be read for it.
            if (this.ReadedVersion() > 2.0)
            {
                m_Count = StruCntReaderWriter.ReadLineInt(sr);
                m_TotalHeight = StruCntReaderWriter.ReadLineDouble(sr);
                m_HeadHeight = StruCntReaderWriter.ReadLineDouble(sr);
                m_HeadDiameter = StruCntReaderWriter.ReadLineDouble(sr);
                m_BodyDiameter = StruCntReaderWriter.ReadLineDouble(sr);
                m_WeldHeight = StruCntReaderWriter.ReadLineDouble(sr);
                m_WeldBaseWidth = StruCntReaderWriter.ReadLineDouble(sr);
            }
        }
        protected override void WriteRecord(StreamWriter sw)
        {
            // The leading six lines keep the 2.0 order and the seven added lines follow, matching
            // ReadRecord's version branch.
            sw.WriteLine(m_Type);
            sw.WriteLine(Grade);
            sw.WriteLine(NameDB);
            sw.WriteLine(Length);
            sw.WriteLine(EL);
            sw.WriteLine(ET);

            // The count is an integer line among doubles and ReadRecord reads it with the integer
            // reader, so its position must not move.
            sw.WriteLine(m_Count);
            sw.WriteLine(m_TotalHeight);
            sw.WriteLine(m_HeadHeight);
            sw.WriteLine(m_HeadDiameter);
            sw.WriteLine(m_BodyDiameter);
            sw.WriteLine(m_WeldHeight);
            sw.WriteLine(m_WeldBaseWidth);
        }

        //Internal members
        private int m_Type;
        private string m_Grade;
        private string m_NameDB;
        private double m_Length;
        private double m_EL;
        private double m_ET;
        private int m_Count;
        private double m_TotalHeight;
        private double m_HeadHeight;
        private double m_HeadDiameter;
        private double m_BodyDiameter;
        private double m_WeldHeight;
        private double m_WeldBaseWidth;
    }
}
