/*
 * Describes a weld by spec text, leg size, length, weld type, two integer flags and a shop or
 * field setting, stored one value per line. ReadRecord reads the first five values at every
 * version, Length only above 1.0 and ShopField only above 2.0, leaving skipped fields unchanged.
 * WriteRecord always writes all seven in read order, the 2.1 layout. The beam and column weld
 * records reuse this class and change only the keyword.
 */
using System;
using ObneLin.Entities;
using System.IO;

namespace ObneLin.Records
{
    public class StruCntWeldMemberRec : StruCntRecord
    {
        #region Attributes
        private string m_Spec;
        private double m_LegSize;
        private double m_Length;
        private WELD_TYPE m_Type;
        private int m_Round;
        private int m_Double;
        private SHOP_FIELD_TYPE m_ShopField;

        #endregion

        #region Constructors

        public StruCntWeldMemberRec()
        {
            // Spec starts as the text null, not a null reference, so WriteRecord emits a real line
            // even when no spec was set.
            m_Spec = "null";
            m_LegSize = 0.0;
            m_Length = 0.0;
            m_Type = WELD_TYPE.UNDEFINDED;
            m_Round = 0;
            m_Double = 0;
            m_ShopField = SHOP_FIELD_TYPE.SHOP;
        }

        #endregion

        #region Properties

        public string Spec { get { return m_Spec; } set { m_Spec = value; } }
        public double LegSize { get { return m_LegSize; } set { m_LegSize = value; } }
        public double Length { get { return m_Length; } set { m_Length = value; } }
        public WELD_TYPE Type { get { return m_Type; } set { m_Type = value; } }
        public int Round { get { return m_Round; } set { m_Round = value; } }
        public int Double { get { return m_Double; } set { m_Double = value; } }
        public SHOP_FIELD_TYPE ShopField { get { return m_ShopField; } set { m_ShopField = value; } }

        #endregion

        #region StruCntRecord Members

        public override string KeyWord
        {
            get { return "WELD_MEMBER"; }
        }

        public override string Version
        {
            get { return "2.1"; }
        }

        protected override void ReadRecord(StreamReader sr)
        {
            // Spec is taken as the raw line with no parsing; spaces or an empty line are kept as
            // they are.
            Spec = sr.ReadLine();
            LegSize = StruCntReaderWriter.ReadLineDouble(sr);
            Type = (WELD_TYPE)StruCntReaderWriter.ReadLineInt(sr);
            Round = StruCntReaderWriter.ReadLineInt(sr);
            Double = StruCntReaderWriter.ReadLineInt(sr);
            // Length sits after the two integer flags in the stream, even though it is declared
            // earlier.
            if (ReadedVersion() > 1.0)
                Length = StruCntReaderWriter.ReadLineDouble(sr);
            if (ReadedVersion() > 2.0)
                ShopField = (SHOP_FIELD_TYPE)StruCntReaderWriter.ReadLineInt(sr);
        }

        protected override void WriteRecord(StreamWriter sw)
        {
            sw.WriteLine(Spec);
            sw.WriteLine(LegSize);
            sw.WriteLine((int)Type);
            sw.WriteLine(Round);
            sw.WriteLine(Double);
            sw.WriteLine(Length);
            sw.WriteLine((int)ShopField);
        }


        #endregion


    }
}
