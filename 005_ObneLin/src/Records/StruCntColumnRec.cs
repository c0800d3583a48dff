/*
 * Holds one column member record: the member data, a splice height, the end-in-joint kind, top and
 * bottom end values, an end restraint code and an extension type and length, each stored as one
 * value per line. The member type given at construction fixes which end kind EndInJnt reports. It
 * also decides how much a record older than 2.2 holds, since non-plain columns stop after the
 * member data. Reading and writing share one field order, so a new field has to go in the same
 * place in both, with a version check on the read side.
 */
using System;
using System.IO;
using ObneLin.Entities;

namespace ObneLin.Records
{
    public class StruCntColumnRec : StruCntRecord
    {
        MEMBER_TYPE m_MemberType;
        StruCntMember m_Column;
        double m_HCol;      //Splice House: Height between sections

        int m_EndInJnt;
        double m_TopEnd;
        double m_BotEnd;

        double m_EndR;      //1 = pin, 2 = rigid

        int m_ExtendType;   //0 = noextension, 1= user defined, 2 = ideal iysi
        double m_ExtendLen; //lenght in mm
        public StruCntColumnRec(MEMBER_TYPE type)
        {
            // Any type the builder does not class as a column falls back to plain COLUMN, so
            // MemberType is always a column kind. This assignment has to come before the EndInJnt
            // line below, because that setter reads the member type.
            m_MemberType = StruCntRecordBuilder.IsColumn(type)? type: MEMBER_TYPE.COLUMN;
            m_Column = new StruCntMember();
            m_HCol = 0.0;
            EndInJnt = END_TYPE.CONTINUOUS;
            m_TopEnd = m_BotEnd = 0.0;
            m_ExtendType = 0;
            m_EndR = m_ExtendLen = 0.0;
        }
        public MEMBER_TYPE MemberType
        {
            get { return m_MemberType; }
        }
        public StruCntMember Column
        {
            get { return m_Column; }
            set { m_Column = value; }
        }
        public double HCol
        {
            get { return m_HCol; }
            set { m_HCol = value; }
        }
        public END_TYPE EndInJnt
        {
            // For a column below the joint the stored value is ignored and TOP_END is reported;
            // for one above, BOTTOM_END is reported. Only a plain column reports the value it
            // stored.
            get //subtituced by a coherent end type
            {
                switch (m_MemberType)
                {
                    case MEMBER_TYPE.COLUMN: return (END_TYPE)m_EndInJnt;
                    case MEMBER_TYPE.COLUMN_BELOW: return END_TYPE.TOP_END;
                    case MEMBER_TYPE.COLUMN_ABOVE: return END_TYPE.BOTTOM_END;
                }
                return (END_TYPE)m_EndInJnt;
            }
            set
            {
                m_EndInJnt = (int)value;
                // Reading the property back and storing the result normalises the field. For
                // COLUMN_BELOW, setting CONTINUOUS leaves m_EndInJnt holding TOP_END, and that is
                // what WriteRecord writes.
                m_EndInJnt = (int)EndInJnt;
            }
        }
        public double TopEnd
        {
            get { return m_TopEnd; }
            set { m_TopEnd = value; }
        }
        public double BotEnd
        {
            get { return m_BotEnd; }
            set { m_BotEnd = value; }
        }
        public double EndR
        {
            get { return m_EndR; }
            set { m_EndR = value; }
        }
        public int ExtendType
        {
            get { return m_ExtendType; }
            set { m_ExtendType = value; }
        }
        public double ExtendLen
        {
            get { return m_ExtendLen; }
            set { m_ExtendLen = value; }
        }

        public override string KeyWord{get{return StruCntRecordBuilder.GetMemberKey(MemberType);}}
        public override string Version{get{return "2.2";}}
        protected override void ReadRecord(StreamReader sr)
        {
            //read version 1.0 - 1.9
            Column = new StruCntMember();
            // Files declaring a record version below 2.0 are refused with a version exception
            // instead of being read.
            if (ReadedVersion() < 2.0)
                throw ExceptionSolraVel.ExceptionSolraVelRecVersionNS(KeyWord, CurrentVersion().ToString(), ReadedVersion().ToString());
            Column.Read(sr);

            // Below and above columns in files before 2.2 end after the member data, so HCol and
            // every later field keep their constructor values.
            if (MemberType != MEMBER_TYPE.COLUMN && ReadedVersion() < 2.2)
                return;

            HCol = StruCntReaderWriter.ReadLineDouble(sr);

            //read version 2.1
            if (ReadedVersion() > 2.0)
            {
                ExtendType = StruCntReaderWriter.ReadLineInt(sr);
                ExtendLen = StruCntReaderWriter.ReadLineDouble(sr);
            }

            //read version 2.2
            if (ReadedVersion() > 2.1)
            {
                // The restraint code is read as an integer line and widened to double. m_EndInJnt
                // is set directly, so the setter's normalisation is skipped here, though the
                // getter still substitutes by member type.
                m_EndR = StruCntReaderWriter.ReadLineInt(sr);
                m_EndInJnt = StruCntReaderWriter.ReadLineInt(sr);
                TopEnd = StruCntReaderWriter.ReadLineDouble(sr);
                BotEnd = StruCntReaderWriter.ReadLineDouble(sr);
            }
        }
        protected override void WriteRecord(StreamWriter sw)
        {
            Column.Write(sw);
            sw.WriteLine(HCol);
            sw.WriteLine(ExtendType);
            sw.WriteLine(ExtendLen);
            sw.WriteLine(m_EndR);
            sw.WriteLine(m_EndInJnt);
            sw.WriteLine(m_TopEnd);
            sw.WriteLine(m_BotEnd);
        }
    }
}
