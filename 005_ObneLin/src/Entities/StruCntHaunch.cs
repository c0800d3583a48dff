using System.IO;

namespace ObneLin.Entities
{
    /// <summary>
    /// The haunch's own shape: its profile block (a catalogue section or the cut plates' sizes).
    /// </summary>
    public class StruCntHaunch : IStruCntSerializable
    {
        private SteelProfile m_Profile = new SteelProfile();

        public SteelProfile Profile { get { return m_Profile; } set { m_Profile = value; } }

        public void Read(StreamReader sr)
        {
            m_Profile = new SteelProfile();
            m_Profile.Read(sr);
        }

        public void Write(StreamWriter sw)
        {
            m_Profile.Write(sw);
        }
    }
}
