using System.IO;

namespace ObneLin.Entities
{
    /// <summary>
    /// A member's section: the catalogue that holds it ("null" when no catalogue does), the design
    /// code whose catalogues were searched, then the profile block.
    /// </summary>
    public class StruCntSection : IStruCntSerializable
    {
        private SteelProfile m_Profile = new SteelProfile();
        private DESIGN_CODE m_SectionAdapter = DESIGN_CODE.UNKNOWN;
        private string m_Catalog = "null";

        public SteelProfile Profile { get { return m_Profile; } set { m_Profile = value; } }
        public DESIGN_CODE SectionAdapter { get { return m_SectionAdapter; } set { m_SectionAdapter = value; } }
        public string Catalog { get { return m_Catalog; } set { m_Catalog = value; } }

        public void Read(StreamReader sr)
        {
            m_Catalog = sr.ReadLine();
            m_SectionAdapter = (DESIGN_CODE)StruCntReaderWriter.ReadLineInt(sr);
            m_Profile = new SteelProfile();
            m_Profile.Read(sr);
        }

        public void Write(StreamWriter sw)
        {
            sw.WriteLine(m_Catalog);
            sw.WriteLine((int)m_SectionAdapter);
            m_Profile.Write(sw);
        }
    }
}
