/*
 * Stores a flange plate with left and right distances, a condition flag and two shop settings,
 * serialized line by line. The plate, distances and condition are read at every version;
 * ShopMember is read from 2.0 on and ShopField only above 2.0. WriteRecord always writes all six
 * values in the 2.1 layout. The Lo and Up records reuse this unchanged and differ only in keyword.
 */
using System;
using System.IO;
using ObneLin.Entities;

namespace ObneLin.Records
{
    public class StruCntPlateBeamPrimaryFlangeRec : StruCntRecord
    {
        #region Attributes
        private StruCntPlate m_Plate;
        private double m_Dleft;
        private double m_Dright;
        private CONDITION_FLAGS m_Condition;
        private MEMBER_TYPE m_ShopMember;
        private SHOP_FIELD_TYPE m_ShopField;
        #endregion

        #region Constructors

        public StruCntPlateBeamPrimaryFlangeRec()
        {
            m_Plate = new StruCntPlate();
            m_Dleft = m_Dright = 0;
            // These defaults remain for any value older data does not carry: UNKNOWN condition,
            // UNDEFINDED member, SHOP.
            m_Condition = CONDITION_FLAGS.UNKNOWN;
            m_ShopMember = MEMBER_TYPE.UNDEFINDED;
            m_ShopField = SHOP_FIELD_TYPE.SHOP;
        }

        #endregion

        #region Properties

        public StruCntPlate Plate { get { return m_Plate; } set { m_Plate = value; } }
        public double Dleft { get { return m_Dleft; } set { m_Dleft = value; } }
        public double Dright { get { return m_Dright; } set { m_Dright = value; } }
        public CONDITION_FLAGS Condition { get { return m_Condition; } set { m_Condition = value; } }
        public MEMBER_TYPE ShopMember { get { return m_ShopMember; } set { m_ShopMember = value; } }
        public SHOP_FIELD_TYPE ShopField { get { return m_ShopField; } set { m_ShopField = value; } }


        #endregion

        #region StruCntRecord Members

        public override string KeyWord
        {
            get { return "PLATE_BEAM_PRIMARY_FLANGE"; }
        }

        public override string Version
        {
            get { return "2.1"; }
        }

        protected override void ReadRecord(StreamReader sr)
        {
            Plate.Read(sr);
            Dleft = StruCntReaderWriter.ReadLineDouble(sr);
            Dright = StruCntReaderWriter.ReadLineDouble(sr);
            // Enums are stored as their integer values; the cast accepts any integer, including
            // ones with no named member.
            Condition = (CONDITION_FLAGS)StruCntReaderWriter.ReadLineInt(sr);
            // 2.0 data includes ShopMember; only data above 2.0 also has ShopField.
            if (ReadedVersion() >= 2.0)
                ShopMember = (MEMBER_TYPE)StruCntReaderWriter.ReadLineInt(sr);
            if (ReadedVersion() > 2.0)
            {
                ShopField = (SHOP_FIELD_TYPE)StruCntReaderWriter.ReadLineInt(sr);
            }
        }

        protected override void WriteRecord(StreamWriter sw)
        {
            Plate.Write(sw);
            sw.WriteLine(Dleft);
            sw.WriteLine(Dright);
            sw.WriteLine((int)Condition);
            sw.WriteLine((int)ShopMember);
            sw.WriteLine((int)ShopField);
        }


        #endregion

    }
}
