/*
 * Base for the versioned records. Export writes the keyword, the version, the subclass body and a
 * closing '*' line. Import reads the version line, checks it, then passes the stream to
 * ReadRecord.
 */
using System;
using System.IO;

namespace ObneLin
{
    public abstract class StruCntRecord : IStruCntRecord
    {
        string m_Version;

        //Abstract methods
        protected abstract void ReadRecord(StreamReader sr);
        protected abstract void WriteRecord(StreamWriter sw);

        protected StruCntRecord()
        {
            m_Version = null;
        }
        public virtual string KeyWord { get { throw new NotImplementedException(); } }
        public virtual string Version { get { throw new NotImplementedException(); } }
        public virtual double ReadedVersion()
        {
            return m_Version == null ? -1.0 : Convert.ToDouble(m_Version, StruCntReaderWriter.FormatProvider);
        }
        public virtual double CurrentVersion()
        {
            return Convert.ToDouble(Version, StruCntReaderWriter.FormatProvider);
        }
        public virtual bool IsValid()
        {
            return (m_Version != null && Convert.ToDouble(m_Version, StruCntReaderWriter.FormatProvider) <= Convert.ToDouble(Version, StruCntReaderWriter.FormatProvider));
        }
        public void Import(StreamReader sr)
        {
            // The stream must stand at the version line, past the keyword line that Export writes.
            // Any version up to the current one is accepted here, and a subclass can still refuse
            // older ones in ReadRecord.
            m_Version = sr.ReadLine();
            if (!IsValid())
                throw ExceptionSolraVel.ExceptionSolraVelRecVersion(KeyWord, m_Version, Version);
            ReadRecord(sr);
        }

        public void Export(StreamWriter sw)
        {
            sw.WriteLine(KeyWord);
            sw.WriteLine(Version);
            WriteRecord(sw);
            sw.WriteLine("*");
        }
    }
}
