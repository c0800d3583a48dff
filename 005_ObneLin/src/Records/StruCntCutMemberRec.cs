/*
 * Stores the cut geometry of a member end in groups: a front cut, top and bottom web reductions,
 * and a flange reduction, each led by an integer type. Reading depends on the stored version.
 * Records before 1.1 carry nine values and leave the type fields and the other extra values
 * untouched. Records at 1.1 carry twenty-two values in a fixed order. Writing always emits the 1.1
 * order, so a 1.0 record is upgraded when it is saved.
 */
using System;
using System.IO;

namespace ObneLin.Records
{
    public class StruCntCutMemberRec : StruCntRecord
    {
        // front cut
        private int    m_TypeCutEnd;
        private double m_Sb;
        private double m_BevelR;

        // web cuts
        private int    m_TypeReduceWebTop;
        private double m_Ct;
        private double m_DCt;
        private double m_Cst;
        private double m_Rt;
        private double m_SlopeAt;
        private double m_SlopeBt;

        private int    m_TypeReduceWebBottom;
        private double m_Cb;
        private double m_DCb;
        private double m_Csb;
        private double m_Rb;
        private double m_SlopeAb;
        private double m_SlopeBb;

        // flange cut
        private int m_TypeReduceFlange;
        private int m_Reduce;
        private double m_C;
        private double m_L;
        private double m_Br2;

        /// <summary>
        /// The type fields start at -1 and every dimension starts at 0.0. m_Reduce is not set here
        /// and keeps the int default of 0. A version 1.0 read leaves the -1 types in place.
        /// </summary>
        public StruCntCutMemberRec()
        {
            m_TypeCutEnd = -1;
            m_Sb = 0.0;
            m_BevelR = 0.0;

            m_TypeReduceWebTop = -1;
            m_Ct = m_DCt = m_Cst = m_Rt = m_SlopeAt = m_SlopeBt = 0.0;

            m_TypeReduceWebBottom = -1;
            m_Cb = m_DCb = m_Csb = m_Rb = m_SlopeAb = m_SlopeBb = 0.0;

            m_TypeReduceFlange = -1;
            m_C = m_L = m_Br2 = 0.0;
        }

        public int TypeCutEnd { get { return m_TypeCutEnd; } set { m_TypeCutEnd = value; } }
        public double Sb { get { return m_Sb; } set { m_Sb = value; } }
        public double BevelR { get { return m_BevelR; } set { m_BevelR = value; } }

        public int TypeReduceWebTop { get { return m_TypeReduceWebTop; } set { m_TypeReduceWebTop = value; } }
        public double Ct { get { return m_Ct; } set { m_Ct = value; } }
        public double DCt { get { return m_DCt; } set { m_DCt = value; } }
        public double Cst { get { return m_Cst; } set { m_Cst = value; } }
        public double Rt { get { return m_Rt; } set { m_Rt = value; } }
        public double SlopeAt { get { return m_SlopeAt; } set { m_SlopeAt = value; } }
        public double SlopeBt { get { return m_SlopeBt; } set { m_SlopeBt = value; } }

        public int TypeReduceWebBottom { get { return m_TypeReduceWebBottom; } set { m_TypeReduceWebBottom = value; } }
        public double Cb { get { return m_Cb; } set { m_Cb = value; } }
        public double DCb { get { return m_DCb; } set { m_DCb = value; } }
        public double Csb { get { return m_Csb; } set { m_Csb = value; } }
        public double Rb { get { return m_Rb; } set { m_Rb = value; } }
        public double SlopeAb { get { return m_SlopeAb; } set { m_SlopeAb = value; } }
        public double SlopeBb { get { return m_SlopeBb; } set { m_SlopeBb = value; } }

        public int TypeReduceFlange { get { return m_TypeReduceFlange; } set { m_TypeReduceFlange = value; } }
        public int Reduce { get { return m_Reduce; } set { m_Reduce = value; } }
        public double C { get { return m_C; } set { m_C = value; } }
        public double L { get { return m_L; } set { m_L = value; } }
        public double Br2 { get { return m_Br2; } set { m_Br2 = value; } }

        #region StruCntRecord Members

        public override string KeyWord { get { return "CUT_MEMBER"; } }

        /// <summary>
        /// Written records always use this layout. ReadRecord compares the stored version with 1.1
        /// to choose a parser.
        /// </summary>
        public override string Version { get { return "1.1"; } }

        /// <summary>
        /// Reads the nine values of the pre-1.1 layout in exactly this order: Sb, Ct, DCt, Cb, DCb,
        /// Reduce, C, L, Br2. Fields with no counterpart here, such as Cst, Rt, the slopes and
        /// BevelR, keep their prior values.
        /// </summary>
        private void ReadRecordVersion10(StreamReader sr)
        {
            m_Sb = StruCntReaderWriter.ReadLineDouble(sr);
            m_Ct = StruCntReaderWriter.ReadLineDouble(sr);
            m_DCt = StruCntReaderWriter.ReadLineDouble(sr);
            m_Cb = StruCntReaderWriter.ReadLineDouble(sr);
            m_DCb = StruCntReaderWriter.ReadLineDouble(sr);
            m_Reduce = StruCntReaderWriter.ReadLineInt(sr);
            m_C = StruCntReaderWriter.ReadLineDouble(sr);
            m_L = StruCntReaderWriter.ReadLineDouble(sr);
            m_Br2 = StruCntReaderWriter.ReadLineDouble(sr);
        }

        protected override void ReadRecord(StreamReader sr)
        {
            // Example: a record stored as 1.0 takes the short path and consumes nine values. A
            // record at 1.1 or later takes the long path and consumes twenty-two.
            if (ReadedVersion() < 1.1)
            {
                ReadRecordVersion10(sr);
            }
            else
            {
                // Each group begins with its integer type and is followed by its dimensions. This
                // order must match WriteRecord value for value, or every later field shifts.
                m_TypeCutEnd = StruCntReaderWriter.ReadLineInt(sr);
                m_Sb = StruCntReaderWriter.ReadLineDouble(sr);

                // The top and bottom web groups have the same shape: the type, then six doubles
                // that end with the two slopes.
                m_TypeReduceWebTop = StruCntReaderWriter.ReadLineInt(sr);
                m_Ct = StruCntReaderWriter.ReadLineDouble(sr);
                m_DCt = StruCntReaderWriter.ReadLineDouble(sr);
                m_Cst = StruCntReaderWriter.ReadLineDouble(sr);
                m_Rt = StruCntReaderWriter.ReadLineDouble(sr);
                m_SlopeAt = StruCntReaderWriter.ReadLineDouble(sr);
                m_SlopeBt = StruCntReaderWriter.ReadLineDouble(sr);

                m_TypeReduceWebBottom = StruCntReaderWriter.ReadLineInt(sr);
                m_Cb = StruCntReaderWriter.ReadLineDouble(sr);
                m_DCb = StruCntReaderWriter.ReadLineDouble(sr);
                m_Csb = StruCntReaderWriter.ReadLineDouble(sr);
                m_Rb = StruCntReaderWriter.ReadLineDouble(sr);
                m_SlopeAb = StruCntReaderWriter.ReadLineDouble(sr);
                m_SlopeBb = StruCntReaderWriter.ReadLineDouble(sr);

                // The flange group has two integers, the type and then Reduce, before its three
                // doubles.
                m_TypeReduceFlange = StruCntReaderWriter.ReadLineInt(sr);
                m_Reduce = StruCntReaderWriter.ReadLineInt(sr);
                m_C = StruCntReaderWriter.ReadLineDouble(sr);
                m_L = StruCntReaderWriter.ReadLineDouble(sr);
                m_Br2 = StruCntReaderWriter.ReadLineDouble(sr);
                // BevelR belongs to the front cut but sits at the very end of the stream, after
                // the flange values. Moving it would misread existing 1.1 records.
                m_BevelR = StruCntReaderWriter.ReadLineDouble(sr);
            }
        }

        /// <summary>
        /// Emits the full 1.1 layout of twenty-two values, in the same order that the long branch
        /// of ReadRecord consumes them.
        /// </summary>
        protected override void WriteRecord(StreamWriter sw)
        {
            sw.WriteLine(m_TypeCutEnd);
            sw.WriteLine(m_Sb);

            sw.WriteLine(m_TypeReduceWebTop);
            sw.WriteLine(m_Ct);
            sw.WriteLine(m_DCt);
            sw.WriteLine(m_Cst);
            sw.WriteLine(m_Rt);
            sw.WriteLine(m_SlopeAt);
            sw.WriteLine(m_SlopeBt);

            sw.WriteLine(m_TypeReduceWebBottom);
            sw.WriteLine(m_Cb);
            sw.WriteLine(m_DCb);
            sw.WriteLine(m_Csb);
            sw.WriteLine(m_Rb);
            sw.WriteLine(m_SlopeAb);
            sw.WriteLine(m_SlopeBb);

            sw.WriteLine(m_TypeReduceFlange);
            sw.WriteLine(m_Reduce);
            sw.WriteLine(m_C);
            sw.WriteLine(m_L);
            sw.WriteLine(m_Br2);
            sw.WriteLine(m_BevelR);
        }

        #endregion
    }
}
