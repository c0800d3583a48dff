/*
 * Holds a beam member record: a member type, a StruCntMember and placement values that are read
 * from and written to a stream. The type is fixed at construction and selects the keyword.
 * ReadRecord rejects stored versions below 2.0 and parses the fields in stream order. WriteRecord
 * always emits the beam, the angle and the offset.
 */
using System;
using System.IO;
using ObneLin.Entities;

namespace ObneLin.Records
{
    public class StruCntBeamRec : StruCntRecord
    {
        private MEMBER_TYPE m_MemberType;
        private StruCntMember m_Beam;
        private double m_Angle;
        private double m_Theta;
        private double m_Rot;
        private double m_Yoffset;

        public StruCntBeamRec(MEMBER_TYPE type)
        {
            // Column types are mapped to UNDEFINDED, so KeyWord is then taken from
            // GetMemberKey(UNDEFINDED) instead of a column key.
            m_MemberType = StruCntRecordBuilder.IsColumn(type) ? MEMBER_TYPE.UNDEFINDED : type;
            m_Beam = new StruCntMember();
            m_Angle = m_Theta = m_Rot = m_Yoffset = 0.0;
        }

        public MEMBER_TYPE MemberType { get { return m_MemberType; } }
        public StruCntMember Beam { get { return m_Beam; } set { m_Beam = value; } }
        public double Angle { get { return m_Angle; } set { m_Angle = value; } }
        public double Theta { get { return m_Theta; } set { m_Theta = value; } }
        public double Rot { get { return m_Rot; } set { m_Rot = value; } }
        public double Yoffset { get { return m_Yoffset; } set { m_Yoffset = value; } }

        #region StruCntRecord Members

        public override string KeyWord { get { return StruCntRecordBuilder.GetMemberKey(MemberType); } }

        public override string Version { get { return "2.1"; } }

        protected override void ReadRecord(StreamReader sr)
        {
            // A new member replaces the old one before parsing, so nothing from an earlier read is
            // left in Beam.
            m_Beam = new StruCntMember();
            
            // Stored versions below 2.0 stop the read with an exception that carries the keyword,
            // the current version and the read version.
            if (ReadedVersion() < 2.0 ) throw ExceptionSolraVel.ExceptionSolraVelRecVersionNS(
                KeyWord , CurrentVersion().ToString() , ReadedVersion().ToString());

            m_Beam.Read(sr);
            if ( !StruCntRecordBuilder.IsSecondaryBeam(MemberType) || ReadedVersion() > 1.0 )
            {
                m_Angle = StruCntReaderWriter.ReadLineDouble(sr);
            }

            // Yoffset is stored only from 2.1 on. A 2.0 record leaves it at its current value,
            // which is 0.0 on a new record.
            if (ReadedVersion() > 2.0) m_Yoffset = StruCntReaderWriter.ReadLineDouble(sr);
        }

        protected override void WriteRecord(StreamWriter sw)
        {
            m_Beam.Write(sw);
            sw.WriteLine(m_Angle);
            sw.WriteLine(m_Yoffset);
        }

        #endregion
    }
}
