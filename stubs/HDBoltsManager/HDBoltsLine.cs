// Stand-in for HDBoltsManager.HDBoltsLine, the outside anchor (HD) bolt library, which is not to be
// had here. It keeps the one text line that describes an anchor bolt and gives it back unchanged.
namespace HDBoltsManager
{
    public class HDBoltsLine
    {
        private readonly string m_Line;

        private HDBoltsLine(string line)
        {
            m_Line = line;
        }

        /// <summary>An empty specification, written as the "null" placeholder line.</summary>
        public static HDBoltsLine CreateNullLine()
        {
            return new HDBoltsLine("null");
        }

        /// <summary>A missing line (end of file) gives the empty specification.</summary>
        public static HDBoltsLine ImportLine(string line)
        {
            return line == null ? CreateNullLine() : new HDBoltsLine(line);
        }

        public string ExportLine()
        {
            return m_Line;
        }
    }
}
