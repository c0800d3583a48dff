/*
 * Stores a member as its nested section block followed by one grade line. Read and Write must keep
 * this order for a file to round-trip.
 */
using System.IO;

namespace ObneLin.Entities
{
    /// <summary>
    /// A column or beam: its section block, then its grade line.
    /// </summary>
    public class StruCntMember : IStruCntSerializable
    {
        private StruCntSection m_Section = new StruCntSection();
        private string m_Grade = "null";

        public StruCntSection Section { get { return m_Section; } set { m_Section = value; } }
        public string Grade { get { return m_Grade; } set { m_Grade = value; } }

        public void Read(StreamReader sr)
        {
            // A fresh section is made so that no values from an earlier read remain.
            m_Section = new StruCntSection();
            m_Section.Read(sr);
            // The grade is upper-cased on read, so a lower-case grade comes back changed.
            m_Grade = sr.ReadLine().ToUpper();
        }

        public void Write(StreamWriter sw)
        {
            m_Section.Write(sw);
            sw.WriteLine(m_Grade);
        }
    }
}
