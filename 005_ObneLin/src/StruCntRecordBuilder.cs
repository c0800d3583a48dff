/*
 * Base for records that belong to one member type and face: it writes and reads a common header
 * and leaves the record body to ReadRecord and WriteRecord in subclasses. Export writes keyword,
 * version, member type, member face, the body and a closing * line. Import starts at the version
 * line, so the keyword must already have been consumed, and it does not read the closing line
 * either. The keyword joins the subclass prefix with the type and face keys, and the version read
 * from the stream drives subclass layout choices through ReadedVersion.
 */
using System;
using System.IO;
namespace ObneLin
{
    public abstract class StruCntRecordBuilder : IStruCntRecord
    {
        protected StruCntRecordBuilder(MEMBER_TYPE type, MEMBER_FACE face)
        {
            // A null version means nothing has been imported yet; ReadedVersion then returns -1
            // and IsValid returns false.
            m_Version = null;
            m_MemberType = type;
            m_MemberFace = face;
        }

        public MEMBER_FACE MemberFace
        {
            get { return m_MemberFace; }
            set { m_MemberFace = value; }
        }
        public MEMBER_TYPE MemberType
        {
            get { return m_MemberType; }
            set { m_MemberType = value; }
        }
        //IStruCntRecord implementation
        public string KeyWord
        {
            get
            {
                return KeyWordRecord +
                    GetMemberTypeKey(MemberType) +
                    GetMemberFaceKey(MemberFace);
            }
        }
        protected abstract string KeyWordRecord
        {
            get;
        }
        
        public abstract string Version
        {
            get;
        }

        /// <summary>
        /// Returns -1 before Import, and otherwise the stored version text parsed with the shared
        /// format provider, so subclasses compare numbers such as 1.5 rather than text.
        /// </summary>
        public double ReadedVersion()
        {
            return (m_Version == null) ? -1 : Convert.ToDouble(m_Version, StruCntReaderWriter.FormatProvider);
        }
        public double CurrentVersion()
        {
            return Convert.ToDouble(Version, StruCntReaderWriter.FormatProvider);
        }
        /// <summary>
        /// A stream is accepted only if it has a version no newer than the one this class writes;
        /// for example 2.1 against a current 2.0 fails, while 1.0 passes.
        /// </summary>
        public Boolean IsValid()
        {
            return  ( m_Version != null &&
                Convert.ToDouble(m_Version, StruCntReaderWriter.FormatProvider) <=
                Convert.ToDouble(Version, StruCntReaderWriter.FormatProvider));
        }
        public void Import(StreamReader sr)
        {
            // Type and face are assigned before the version check, so a rejected stream still
            // leaves them and the version changed on this object.
            m_Version = sr.ReadLine();
            MemberType = (MEMBER_TYPE)StruCntReaderWriter.ReadLineInt(sr);
            MemberFace = (MEMBER_FACE)StruCntReaderWriter.ReadLineInt(sr);
            if (!IsValid())
                throw new Exception();
            ReadRecord(sr);
        }
        public void Export(StreamWriter sw)
        {
            sw.WriteLine(KeyWord);
            sw.WriteLine(Version);
            sw.WriteLine((int)MemberType);
            sw.WriteLine((int)MemberFace);
            WriteRecord(sw);
            sw.WriteLine("*");
        }

        public static bool IsColumn(MEMBER_TYPE type)
        {
            return type == MEMBER_TYPE.COLUMN ||
                type == MEMBER_TYPE.COLUMN_ABOVE ||
                type == MEMBER_TYPE.COLUMN_BELOW;
        }
        public static bool IsSecondaryBeam(MEMBER_TYPE type)
        {
            return type == MEMBER_TYPE.BEAM_LEFT ||
                type == MEMBER_TYPE.BEAM_RIGHT;
        }
        /// <summary>
        /// Gives the underscored names; KeyWord uses GetMemberTypeKey instead, whose names have no
        /// underscores, so the two cannot be swapped without changing stored keywords.
        /// </summary>
        public static string GetMemberKey(MEMBER_TYPE type)
        {
            switch (type)
            {
                case MEMBER_TYPE.COLUMN:
                    return "COLUMN";
                case MEMBER_TYPE.COLUMN_BELOW:
                    return "COLUMN_BELOW";
                case MEMBER_TYPE.COLUMN_ABOVE:
                    return "COLUMN_ABOVE";
                case MEMBER_TYPE.BEAM_LEFT:
                    return "BEAM_LEFT";
                case MEMBER_TYPE.BEAM_RIGHT:
                    return "BEAM_RIGHT";
                case MEMBER_TYPE.BEAM_PRIMARY:
                    return "BEAM_PRIMARY";
                default:
                    return "";
            }
        }
        public static string GetMemberTypeKey(MEMBER_TYPE type)
        {
            switch (type)
            {
                case MEMBER_TYPE.COLUMN:
                    return "COLUMN" ;
                case MEMBER_TYPE.COLUMN_BELOW:
                    return "COLUMNBELOW" ;
                case MEMBER_TYPE.COLUMN_ABOVE:
                    return "COLUMNABOVE" ;
                case MEMBER_TYPE.BEAM_LEFT:
                    return "BEAMLEFT" ;
                case MEMBER_TYPE.BEAM_RIGHT:
                    return "BEAMRIGHT" ;
                case MEMBER_TYPE.BEAM_PRIMARY:
                    return "BEAMPRIMARY" ;    
                // Any other member type, such as the undefined one, adds nothing to the keyword.
                default:
                    return "";
            }
        }
        public static string GetMemberFaceKey(MEMBER_FACE face)
        {
            switch (face)
            {
                case MEMBER_FACE.END:
                    return "END"  ;
                case MEMBER_FACE.WEB:
                    return "WEB"  ;
                case MEMBER_FACE.FLANGE_UP:
                    return "FLANGEUP"  ;
                case MEMBER_FACE.FLANGE_LO:
                    return "FLANGELO"  ;
                case MEMBER_FACE.FLANGE:
                    return "FLANGE";
                case MEMBER_FACE.FLANGE_UP_IN:
                    return "FLANGEUPIN";
                case MEMBER_FACE.FLANGE_LO_IN:
                    return "FLANGELOIN";
                case MEMBER_FACE.FLANGE_IN:
                    return "FLANGEIN";
                // Unlisted faces, including the undefined one, add nothing to the keyword.
                default:
                    return "";
            }
        }
        protected abstract void ReadRecord(StreamReader sr);
        protected abstract void WriteRecord(StreamWriter sw);


        private string m_Version;
        private MEMBER_FACE m_MemberFace;
        private MEMBER_TYPE m_MemberType;

    }
}
