/*
 * Reads and writes the file header. The header is made of leading comment and description lines, a
 * single "VERSION x.y" line, then the design code, project text fields and a validity flag. It
 * implements IStruCntRecord directly, because its version number shares a line with the keyword
 * and is parsed from that line. Import rewinds the stream and leaves it just after the header
 * fields. Export always writes the 2.0 layout, so headers from older files are upgraded when
 * saved.
 */
using System;
using System.IO;

namespace ObneLin.Records
{
    public class StruCntHeaderRec : IStruCntRecord
    {
        string m_Version;
        int    m_DatFileType;
        int    m_Valid;

        string m_MacroDescription;
        string m_Project;
        string m_Description;
        string m_Engineer;
        string m_Company;
        string m_CompanyLogoPath;

        public StruCntHeaderRec()
        {
            m_Version = null;
            m_DatFileType = 0;
            m_MacroDescription = "";
            m_Project = "";
            m_Engineer = "";
            m_Description= "";
            m_Company = "";
            m_CompanyLogoPath = "";
            m_Valid = 0;
        }
        public int DatFileType
        {
            get { return m_DatFileType; }
            set { m_DatFileType = value; }
        }
        public DESIGN_CODE DatType
        {
            get { return (DESIGN_CODE)m_DatFileType; }
            set { m_DatFileType = (int)value; }
        }
        public bool Valid
        {
            get { return m_Valid == 0 ? false : true ; }
            set { m_Valid = value == true ? 1 : 0; }
        }
        public string MacroDescription
        {
            get { return m_MacroDescription; }
            set { m_MacroDescription = value; }
        }
        public string Project
        {
            get { return m_Project; }
            set { m_Project = value; }
        }
        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }
        public string Engineer
        {
            get { return m_Engineer; }
            set { m_Engineer = value; }
        }        
        public string Company
        {
            get { return m_Company; }
            set { m_Company = value; }
        }
        public string CompanyLogoPath
        {
            get { return m_CompanyLogoPath; }
            set { m_CompanyLogoPath = value; }
        }
        /// <summary>
        /// Prepends the prefix unless the prefix is null or empty; for example, Project "Bridge" is
        /// written as "PROJECT=Bridge".
        /// </summary>
        string ValueWithProfix(string value, string profix)
        {
            string stout = value;
            if (!string.IsNullOrEmpty(profix))
                stout = profix + value;
            return stout;
        }
        /// <summary>
        /// Strips the prefix only when the line begins with it: "PROJECT=Bridge" gives "Bridge",
        /// while a line without the prefix is kept whole.
        /// </summary>
        string ValueWithoutProfix(string value, string profix)
        {
            string stout = value;
            if (!string.IsNullOrEmpty(profix) && value.StartsWith(profix))
            {
                stout = value.Substring(profix.Length);
            }
            return stout;
        }

        public string KeyWord { get { return "VERSION"; } }
        public string Version { get { return "VERSION 2.0"; } }
        public bool IsValid()
        {
            // Rejects a missing or unrecognised version line, which gives -1, and any version
            // newer than the 2.0 this code writes.
            return ReadVersion() > 0 && ReadVersion() <= CurrentVersion();
        }
        public double ReadVersion()
        {
            if (m_Version == null)
                return -1.0;
            // Anything not starting with the keyword, or shorter than the keyword plus three
            // characters, has no number; e.g. "VERSION 1.4" passes, and the digits after the
            // keyword become 1.4.
            if (!m_Version.StartsWith(KeyWord) || m_Version.Length < KeyWord.Length + 3)
                return -1.0;

            int idx = KeyWord.Length;
            // Skips spaces or any other non-digit characters after the keyword. If no digit is
            // found, idx reaches the end and the parse of the empty remainder throws a
            // FormatException.
            while (idx < m_Version.Length)
            {
                if (char.IsDigit(m_Version[idx]))
                {
                    break;
                }
                idx++;
            }
            string versionNumber = m_Version.Substring(idx);
            return Convert.ToDouble(versionNumber, StruCntReaderWriter.FormatProvider);
        }
        public double CurrentVersion()
        {
            // Parses the text after the keyword in Version, " 2.0", giving 2.0.
            return Convert.ToDouble(Version.Substring(KeyWord.Length), StruCntReaderWriter.FormatProvider);
        }
        public void Import(StreamReader sr)
        {
            // Rewinds so the header is always read from the first line, wherever the reader stood
            // before.
            sr.BaseStream.Seek(0, SeekOrigin.Begin);
            string strVersion;
            ////read macro descritpion
            while ((strVersion = sr.ReadLine()) != null)
            {
                //Version is just after the macro description
                if (strVersion.StartsWith(KeyWord))
                {
                    break;
                }
                // Lines before the version line are trimmed, and those starting with '*' are
                // skipped. Every other line overwrites MacroDescription, so the last such line
                // before the version line is the one kept.
                strVersion = strVersion.Trim();
                while (strVersion.Length > 0 && strVersion[0] == ' ')
                {
                    strVersion = strVersion.Substring(1);
                }
                if (strVersion.StartsWith("*"))  //jump line        
                    continue;
                m_MacroDescription = strVersion;
            }
            // Reaching the end of the stream without a VERSION line makes the file invalid.
            if (strVersion == null || !strVersion.StartsWith(KeyWord))
                throw new ExceptionSolraVel(EXCEPTION_SOLRAVEL.INVALID_FILE);
            m_Version = strVersion;
            if (!IsValid())
                throw ExceptionSolraVel.ExceptionSolraVelVersion(m_Version, Version);
            double versionNumber = ReadVersion();

            if (versionNumber < 1.4)//before VERSION 1.4 all the files were for the American design code
            {
                DatType = DESIGN_CODE.AISC;
            }
            else
            {
                // From 1.4 on, the design code is stored as an integer line right after the
                // version line.
                DatFileType = StruCntReaderWriter.ReadLineInt(sr);
            }

            // Each later header version adds lines in order: 1.1 adds project, engineer and
            // description, 1.2 the company, 1.3 the logo path and 1.5 the validity flag. For
            // example, a 1.3 file is set to AISC and reads the three text lines, the company and
            // the logo, but no flag, so Valid stays false.
            if (versionNumber > 1.0)
            {
                Project     = ValueWithoutProfix(sr.ReadLine(), "PROJECT=");
                Engineer    = ValueWithoutProfix(sr.ReadLine(), "ENGINEER=");
                Description = ValueWithoutProfix(sr.ReadLine(), "DESCRIPTION=");
            }

            if (versionNumber > 1.1)
            {
                Company = ValueWithoutProfix(sr.ReadLine(), "COMPANY=");
            }

            if (versionNumber > 1.2)
            {
                CompanyLogoPath = ValueWithoutProfix(sr.ReadLine(), "CMP_LOGO=");
            }

            if (versionNumber > 1.4)
            {
                m_Valid = StruCntReaderWriter.ReadLineInt(sr);
            }
        }

        public void Export(StreamWriter sw)
        {
            sw.WriteLine("* BIMReview generated data file");
            sw.WriteLine("* EvmeNia Setup");
            MacroDescription.Trim();
            // The description gets a leading space after two '*' comment lines. Import trims that
            // space and skips the comment lines, so the description reads back unchanged.
            sw.WriteLine(string.Format(" {0}", MacroDescription));
            sw.WriteLine(Version);
            sw.WriteLine(DatFileType);
            sw.WriteLine(ValueWithProfix(Project,     "PROJECT="));
            sw.WriteLine(ValueWithProfix(Engineer,    "ENGINEER="));
            sw.WriteLine(ValueWithProfix(Description, "DESCRIPTION="));
            sw.WriteLine(ValueWithProfix(Company,     "COMPANY="));
            sw.WriteLine(ValueWithProfix(CompanyLogoPath, "CMP_LOGO="));
            sw.WriteLine(m_Valid);
            sw.WriteLine("*");
        }
    }
}
