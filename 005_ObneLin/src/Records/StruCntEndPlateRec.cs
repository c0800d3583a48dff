/*
 * Stores an end plate and three extra values, reading fields conditionally on ReadedVersion() so
 * older data still loads. Each later field is gated: Dtop above 1.0, ShopMember from 2.0,
 * ShopField above 2.0; a skipped field keeps its current value, the constructor default on a new
 * record. WriteRecord always writes all four in the 2.1 order.
 */
using System;
using ObneLin.Entities;
using System.IO;

namespace ObneLin.Records
{
    public class StruCntEndPlateRec : StruCntRecord
    {
        #region Attributes
        private StruCntPlate m_Plate;
        private double m_dtop;
        private MEMBER_TYPE m_ShopMember;
        private SHOP_FIELD_TYPE m_ShopField;

        #endregion

        #region Constructors

        public StruCntEndPlateRec()
        {
            m_Plate = new StruCntPlate();
            m_dtop = 0.0;
            m_ShopMember = MEMBER_TYPE.UNDEFINDED;
            m_ShopField = SHOP_FIELD_TYPE.SHOP;
        }

        #endregion

        #region Properties

        public StruCntPlate Plate { get { return m_Plate; } set { m_Plate = value; } }
        public double Dtop { get { return m_dtop; } set { m_dtop = value; } }
        public MEMBER_TYPE ShopMember { get { return m_ShopMember; } set { m_ShopMember = value; } }
        public SHOP_FIELD_TYPE ShopField { get { return m_ShopField; } set { m_ShopField = value; } }
        #endregion

 
        #region StruCntRecord Members

        public override string KeyWord
        {
            get { return "END_PLATE"; }
        }

        public override string Version
        {
            get { return "2.1"; }
        }

        protected override void ReadRecord(StreamReader sr)
        {
            Plate.Read(sr);
            if (ReadedVersion() > 1.0)
                Dtop = StruCntReaderWriter.ReadLineDouble(sr);
            // Note the >= here: 2.0 data has ShopMember but not ShopField, which needs a version
            // above 2.0.
            if (ReadedVersion() >= 2.0)
                ShopMember = (MEMBER_TYPE)StruCntReaderWriter.ReadLineInt(sr);
            if (ReadedVersion() > 2.0)
                ShopField = (SHOP_FIELD_TYPE)StruCntReaderWriter.ReadLineInt(sr);
        }

        protected override void WriteRecord(StreamWriter sw)
        {
            Plate.Write(sw);
            // Written unconditionally, so a new record loaded from 1.0 data is saved with Dtop
            // 0.0.
            sw.WriteLine(Dtop);
            sw.WriteLine((int)ShopMember);
            sw.WriteLine((int)ShopField);
        }


        #endregion

    }
}
