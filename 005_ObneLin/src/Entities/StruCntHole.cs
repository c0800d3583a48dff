using System.IO;

namespace ObneLin.Entities
{
    /// <summary>
    /// The holes of a bolt grid: hole type and diameter, one line each.
    /// </summary>
    internal class StruCntHole : IStruCntSerializable
    {
        private int m_Type;
        private double m_Diameter;

        public int Type { get { return m_Type; } set { m_Type = value; } }
        public double Diameter { get { return m_Diameter; } set { m_Diameter = value; } }

        public void Read(StreamReader sr)
        {
            m_Type = StruCntReaderWriter.ReadLineInt(sr);
            m_Diameter = StruCntReaderWriter.ReadLineDouble(sr);
        }

        public void Write(StreamWriter sw)
        {
            sw.WriteLine(m_Type);
            sw.WriteLine(m_Diameter);
        }
    }
}
