using System.IO;

namespace ObneLin.Entities
{
    /// <summary>
    /// A weld inside a record: electrode spec, leg size and weld type, one line each, in the order
    /// the WELD_ records use.
    /// </summary>
    public class StruCntWeld : IStruCntSerializable
    {
        private string m_Spec = "null";
        private double m_LegSize;
        private WELD_TYPE m_Type = WELD_TYPE.FILLET;

        public string Spec { get { return m_Spec; } set { m_Spec = value; } }
        public double LegSize { get { return m_LegSize; } set { m_LegSize = value; } }
        public WELD_TYPE Type { get { return m_Type; } set { m_Type = value; } }

        public void Read(StreamReader sr)
        {
            m_Spec = sr.ReadLine().ToUpper();
            m_LegSize = StruCntReaderWriter.ReadLineDouble(sr);
            m_Type = (WELD_TYPE)StruCntReaderWriter.ReadLineInt(sr);
        }

        public void Write(StreamWriter sw)
        {
            sw.WriteLine(m_Spec);
            sw.WriteLine(m_LegSize);
            sw.WriteLine((int)m_Type);
        }
    }
}
