/*
 * Fixes one number format for record files that does not depend on the machine's culture: a dot as
 * decimal separator and a comma as group separator. StruCntStreamWriter reports this format, so
 * numbers written through it parse back with the ReadLine helpers. Each helper turns one line into
 * one int, long or double.
 */
using System;
using System.IO;
using System.Globalization;

namespace ObneLin
{
    internal class StruCntStreamWriter : StreamWriter
    {
        public StruCntStreamWriter(string path)
            : base(path)
        { }

        public StruCntStreamWriter(string path, bool append)
            : base(path, append)
        { }

        /// <summary>
        /// TextWriter formats numbers with this provider, so 0.5 is written as 0.5 even where the
        /// culture uses a decimal comma.
        /// </summary>
        public override IFormatProvider FormatProvider
        {
            get { return StruCntReaderWriter.FormatProvider; }
        }
    }

    internal static class StruCntReaderWriter
    {
        private static NumberFormatInfo m_FormatProvider;

        public static IFormatProvider FormatProvider
        {
            get
            {
                // Built on first use and then shared by every reader and writer.
                if (m_FormatProvider == null)
                {
                    m_FormatProvider = new NumberFormatInfo();
                    m_FormatProvider.NumberDecimalSeparator = ".";
                    m_FormatProvider.NumberGroupSeparator = ",";
                    m_FormatProvider.NegativeSign = "-";
                    m_FormatProvider.NumberGroupSizes = new int[] { 3 };
                }

                return m_FormatProvider;
            }
        }

        public static StreamWriter GetStruCntStreamWriter(string path)
        { return new StruCntStreamWriter(path); }

        public static StreamWriter GetStruCntStreamWriter(string path, bool append)
        { return new StruCntStreamWriter(path, append); }

        /// <summary>
        /// The end of the stream gives 0 instead of an error, so a short file yields zeros for the
        /// fields that remain. Text that cannot be parsed throws the SolraVel format exception,
        /// which carries the bad line.
        /// </summary>
        public static double ReadLineDouble(StreamReader sr)
        {
            double d = 0;

            string line = sr.ReadLine();

            if (line == null)
                return d;

            try
            { d = Convert.ToDouble(line, FormatProvider); }
            catch
            { throw ExceptionSolraVel.ExceptionSolraVelFormatDouble(line); }

            return d;
        }

        public static int ReadLineInt(StreamReader sr)
        {
            int i = 0;

            string line = sr.ReadLine();

            if (line == null)
                return 0;

            // Integer parsing allows no group separator, so 1,000 throws. 3000000000 also throws
            // because it overflows Int32. Both raise the format-int exception.
            try
            { i = Convert.ToInt32(line, FormatProvider); }
            catch 
            { throw ExceptionSolraVel.ExceptionSolraVelFormatInt(line); }

            return i;
        }

        public static long ReadLineLong(StreamReader sr)
        {
            long l = 0;

            string line = sr.ReadLine();

            if (line == null)
                return 0;

            try
            { l = Convert.ToInt64(line, FormatProvider); }
            catch 
            { throw ExceptionSolraVel.ExceptionSolraVelFormatLong(line); }

            return l;
        }

        public static void ReadComments(StreamReader sr)
        {
            string line;
            // Skips lines until one starts with an asterisk, then consumes that line too and
            // stops. Empty lines are skipped, and if no line starts with an asterisk the rest of
            // the stream is consumed.
            while ((line = sr.ReadLine()) != null)
            {
                if (!line.StartsWith("*"))
                    continue;
                else
                    return;
            }
        }
    }
}
