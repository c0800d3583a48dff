using System.Collections.Generic;
using System.IO;

namespace ObneLin.Entities
{
    /// <summary>
    /// A steel profile by name and type, with its dimensions. An I section holds five values:
    /// depth, flange width, web thickness, flange thickness and root radius. Written as name, type,
    /// value count, then one value a line.
    /// </summary>
    public class SteelProfile : IStruCntSerializable
    {
        private string m_Name = "null";
        private SECTION_PROFILE_TYPE m_Type = SECTION_PROFILE_TYPE.STANDARD_I;
        private List<double> m_Values = new List<double>();

        public string Name { get { return m_Name; } set { m_Name = value; } }
        public SECTION_PROFILE_TYPE Type { get { return m_Type; } set { m_Type = value; } }
        public List<double> Values { get { return m_Values; } set { m_Values = value; } }

        /// <summary>The first value; 0 while the profile holds none.</summary>
        public double Depth
        {
            get { return m_Values.Count > 0 ? m_Values[0] : 0.0; }
        }

        public void Read(StreamReader sr)
        {
            m_Name = sr.ReadLine();
            m_Type = (SECTION_PROFILE_TYPE)StruCntReaderWriter.ReadLineInt(sr);
            int count = StruCntReaderWriter.ReadLineInt(sr);
            m_Values = new List<double>();
            for (int i = 0; i < count; i++)
                m_Values.Add(StruCntReaderWriter.ReadLineDouble(sr));
        }

        public void Write(StreamWriter sw)
        {
            sw.WriteLine(m_Name);
            sw.WriteLine((int)m_Type);
            sw.WriteLine(m_Values.Count);
            foreach (double value in m_Values)
                sw.WriteLine(value);
        }
    }
}
