/*
 * Pairs an error code with a message built from it, and can append the keyword of a record. Only
 * internal constructors and static factories create instances, so code outside this assembly can
 * catch these errors but not raise them. The record can be attached after construction, so a
 * caller higher up can tag an error it catches.
 */
using System;

namespace ObneLin
{
    /// <summary>
    /// The one error the connection file raises. CodeSolraVel tells what went wrong; the keyword of
    /// the record being read or written is added to the message once it is known.
    /// </summary>
    public class ExceptionSolraVel : Exception
    {
        private readonly EXCEPTION_SOLRAVEL m_Code;
        private string m_Record;

        /// <summary>
        /// The message is just the code's name, for example "FILE_NF".
        /// </summary>
        internal ExceptionSolraVel(EXCEPTION_SOLRAVEL code)
            : this(code, code.ToString(), null)
        { }

        /// <summary>
        /// Keeps the wrapped exception as InnerException and builds the text as "CODE: inner
        /// message".
        /// </summary>
        internal ExceptionSolraVel(EXCEPTION_SOLRAVEL code, Exception inner)
            : this(code, code.ToString() + ": " + inner.Message, inner)
        { }

        private ExceptionSolraVel(EXCEPTION_SOLRAVEL code, string message, Exception inner)
            : base(message, inner)
        {
            m_Code = code;
        }

        internal EXCEPTION_SOLRAVEL CodeSolraVel
        {
            get { return m_Code; }
        }

        public override string Message
        {
            // The record suffix is added each time Message is read, so a keyword set later still
            // shows. For example, base "FORMAT_INT: 'x'" with record "REC" reads "FORMAT_INT: 'x'
            // (record REC)".
            get { return m_Record == null ? base.Message : base.Message + " (record " + m_Record + ")"; }
        }

        /// <summary>
        /// A second call replaces the first keyword and does not add to it.
        /// </summary>
        internal static void SetExceptionSolraVelRecord(ExceptionSolraVel exce, string keyword)
        {
            exce.m_Record = keyword;
        }

        internal static ExceptionSolraVel ExceptionObneLinNotFound(string filename)
        {
            return new ExceptionSolraVel(EXCEPTION_SOLRAVEL.FILE_NF, "FILE_NF: " + filename, null);
        }

        /// <summary>The file's header version is missing or newer than the code's.</summary>
        internal static ExceptionSolraVel ExceptionSolraVelVersion(string readVersion, string currentVersion)
        {
            // Both versions are quoted, so an empty read version shows as ''.
            return new ExceptionSolraVel(EXCEPTION_SOLRAVEL.FILE_VERSION,
                "FILE_VERSION: read '" + readVersion + "', supported '" + currentVersion + "'", null);
        }

        /// <summary>A record's version is missing or newer than the code's.</summary>
        internal static ExceptionSolraVel ExceptionSolraVelRecVersion(string keyword, string readVersion, string currentVersion)
        {
            ExceptionSolraVel exce = new ExceptionSolraVel(EXCEPTION_SOLRAVEL.RECORD_VERSION,
                "RECORD_VERSION: read '" + readVersion + "', supported '" + currentVersion + "'", null);
            // The keyword is attached at once because the record being read is already known here.
            SetExceptionSolraVelRecord(exce, keyword);
            return exce;
        }

        /// <summary>A record's version is older than the code still reads.</summary>
        internal static ExceptionSolraVel ExceptionSolraVelRecVersionNS(string keyword, string currentVersion, string readVersion)
        {
            // The parameter order differs from ExceptionSolraVelRecVersion: the current version
            // comes before the read one, although the message names the read version first.
            ExceptionSolraVel exce = new ExceptionSolraVel(EXCEPTION_SOLRAVEL.RECORD_VERSION_NS,
                "RECORD_VERSION_NS: read '" + readVersion + "', current '" + currentVersion + "'", null);
            SetExceptionSolraVelRecord(exce, keyword);
            return exce;
        }

        internal static ExceptionSolraVel ExceptionSolraVelFormatDouble(string line)
        {
            // The offending line is quoted so that leading or trailing spaces stay visible.
            return new ExceptionSolraVel(EXCEPTION_SOLRAVEL.FORMAT_DOUBLE, "FORMAT_DOUBLE: '" + line + "'", null);
        }

        internal static ExceptionSolraVel ExceptionSolraVelFormatInt(string line)
        {
            return new ExceptionSolraVel(EXCEPTION_SOLRAVEL.FORMAT_INT, "FORMAT_INT: '" + line + "'", null);
        }

        internal static ExceptionSolraVel ExceptionSolraVelFormatLong(string line)
        {
            return new ExceptionSolraVel(EXCEPTION_SOLRAVEL.FORMAT_LONG, "FORMAT_LONG: '" + line + "'", null);
        }
    }
}
