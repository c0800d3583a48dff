/*
 * Holds a connection type code, a position code and an annex code, read and written as three
 * integer lines, with the later fields guarded by the file's version.
 */
using System;
using System.IO;

namespace ObneLin.Records
{
    public class StruCntConnectionTypeRec : StruCntRecord
    {
        int m_ConnectionType;
        int m_Position;
        int m_Annex;

        public StruCntConnectionTypeRec()
        {
            m_ConnectionType = 0;
            m_Position = 0;
            m_Annex = 0;
        }
        public int ConnectionType
        {
            get { return m_ConnectionType; }
            set { m_ConnectionType = value; }
        }
        public int Position
        {
            get { return m_Position; }
            set { m_Position = value; }
        }
        public int Annex
        {
            get { return m_Annex; }
            set { m_Annex = value; }
        }
        
        public override string KeyWord{get{return "CONNECTION_TYPE";}}
        public override string Version{get{return "1.2";}}
        protected override void ReadRecord(StreamReader sr)
        {
            ConnectionType = StruCntReaderWriter.ReadLineInt(sr);
            if (ReadedVersion() > 1.0)
                Position = StruCntReaderWriter.ReadLineInt(sr);
            // Files at 1.0 or 1.1 have no annex line, so the annex falls back to 2. A 1.0 file
            // also leaves Position at its constructor value of 0.
            Annex = 2; //default normative annex
            if (ReadedVersion() > 1.1)
                Annex = StruCntReaderWriter.ReadLineInt(sr);
        }
        protected override void WriteRecord(StreamWriter sw)
        {
            sw.WriteLine(ConnectionType);
            sw.WriteLine(Position);
            sw.WriteLine(Annex);
        }
    }
}
