using System.IO;

namespace ObneLin.Entities
{
    /// <summary>
    /// A bolt inside a bolt grid record: designation, grade and diameter, one line each. Records of
    /// version 1.0 hold no designation line.
    /// </summary>
    public class StruCntBolt : IStruCntSerializable
    {
        private string m_Designation = "null";
        private string m_Grade = "null";
        private double m_Diameter;

        public string Designation { get { return m_Designation; } set { m_Designation = value; } }
        public string Grade { get { return m_Grade; } set { m_Grade = value; } }
        public double Diameter { get { return m_Diameter; } set { m_Diameter = value; } }

        public void Read(StreamReader sr)
        {
            m_Designation = sr.ReadLine();
            ReadNoDesignation(sr);
        }

        /// <summary>The designation keeps its current value.</summary>
        public void ReadNoDesignation(StreamReader sr)
        {
            m_Grade = sr.ReadLine().ToUpper();
            m_Diameter = StruCntReaderWriter.ReadLineDouble(sr);
        }

        public void Write(StreamWriter sw)
        {
            sw.WriteLine(m_Designation);
            sw.WriteLine(m_Grade);
            sw.WriteLine(m_Diameter);
        }
    }
}
