/*
 * Records a beam flange plate with its end distance, connection condition, shop member, shop or
 * field choice and inner plate data. The lower or upper flag that subclasses pass decides whether
 * records at version 1.2 or older use the old lower-flange layout. Otherwise the fields are read
 * in one sequence, and each optional value is read only when the version is high enough.
 * WriteRecord always emits the full 1.5 sequence.
 */
using System;
using System.IO;
using ObneLin.Entities;

namespace ObneLin.Records
{
    public class StruCntPlateBeamFlangeRec : StruCntRecord
    {
        /// <summary>
        /// This is set once by the constructor and is consulted only by ReadRecord.
        /// </summary>
        private bool m_bLowerFlange;
        private StruCntPlate m_Plate;
        private double m_Dend;
        private CONDITION_FLAGS m_Condition;
        private MEMBER_TYPE m_ShopMember;
        private SHOP_FIELD_TYPE m_ShopField;

        // internal plates
        private int m_hasInnerPlates;
        private double m_InnerPlateT;
        private double m_InnerPlateW;

        public StruCntPlateBeamFlangeRec(bool bLowerFlange)
        {
            m_bLowerFlange = bLowerFlange;
            m_Plate = new StruCntPlate();
            m_InnerPlateW = m_InnerPlateT = m_Dend = 0.0;
            m_Condition = CONDITION_FLAGS.UNKNOWN;
            m_ShopMember = MEMBER_TYPE.UNDEFINDED;
            m_ShopField = SHOP_FIELD_TYPE.SHOP;
            m_hasInnerPlates = 0;
        }

        public StruCntPlate Plate { get { return m_Plate; } set { m_Plate = value; } }
        public double Dend { get { return m_Dend; } set { m_Dend = value; } }
        public CONDITION_FLAGS Condition { get { return m_Condition; } set { m_Condition = value; } }
        public MEMBER_TYPE ShopMember { get { return m_ShopMember; } set { m_ShopMember = value; } }
        public SHOP_FIELD_TYPE ShopField { get { return m_ShopField; } set { m_ShopField = value; } }

        // dwg only
        public bool HasInnerPlates
        {
            // The field holds the raw integer from the stream, so only exactly 1 counts as true. A
            // value of 2 or -1 reports false.
            get { return m_hasInnerPlates == 1; }
            set { m_hasInnerPlates = value ? 1 : 0; }
        }
        public double InnerPlateThickness { get { return m_InnerPlateT; } set { m_InnerPlateT = value; } }
        public double InnerPlateWidth { get { return m_InnerPlateW; } set { m_InnerPlateW = value; } }

        #region StruCntRecord Members

        public override string KeyWord 
        { 
            get { return "PLATE_BEAM_FLANGE"; }
        }

        public override string Version { get { return "1.5"; } }

        /// <summary>
        /// In the old lower-flange layout, version 1.2 has the plate, Dend, Condition, the inner
        /// flag and the thickness. Version 1.1 has the plate and Condition only, and 1.0 has just
        /// the plate. Values that are not read keep their current ones.
        /// </summary>
        private void ReadOldLowerFlange(StreamReader sr)
        {
            m_Plate.Read(sr);
            if (ReadedVersion() > 1.1)
            {
                Dend = StruCntReaderWriter.ReadLineDouble(sr);
                Condition = (CONDITION_FLAGS)StruCntReaderWriter.ReadLineInt(sr);

                // new dwg records
                m_hasInnerPlates = StruCntReaderWriter.ReadLineInt(sr);
                InnerPlateThickness = StruCntReaderWriter.ReadLineDouble(sr);
            }
            else if (ReadedVersion() > 1.0)
            {
                Condition = (CONDITION_FLAGS)StruCntReaderWriter.ReadLineInt(sr);
            }
        }

        protected override void ReadRecord(StreamReader sr)
        {
            // Example: at version 1.1 a lower flange reads the plate and then Condition. An upper
            // flange at the same version reads the plate, Dend, the inner flag and the thickness,
            // with no Condition.
            if (ReadedVersion() <= 1.2 && m_bLowerFlange)
            {
                ReadOldLowerFlange(sr);
            }
            else
            {
                m_Plate.Read(sr);

                Dend = StruCntReaderWriter.ReadLineDouble(sr);

                if (ReadedVersion() > 1.1) Condition = (CONDITION_FLAGS)StruCntReaderWriter.ReadLineInt(sr);

                if (ReadedVersion() > 1.0)
                {
                    // new dwg records
                    m_hasInnerPlates = StruCntReaderWriter.ReadLineInt(sr);
                    InnerPlateThickness = StruCntReaderWriter.ReadLineDouble(sr);
                }

                // Width appears from 1.4 but is read before ShopMember, which appears from 1.3,
                // because that is where the stream places it.
                if (ReadedVersion() > 1.3)
                {
                    InnerPlateWidth = StruCntReaderWriter.ReadLineDouble(sr);
                }

                if (ReadedVersion() > 1.2) ShopMember = (MEMBER_TYPE)StruCntReaderWriter.ReadLineInt(sr);

                // ShopField exists only from 1.5. Older records keep its current value, which is
                // SHOP on a new record.
                if (ReadedVersion() > 1.4)
                {
                    ShopField = (SHOP_FIELD_TYPE)StruCntReaderWriter.ReadLineInt(sr);
                }
            }
        }

        /// <summary>
        /// The order matches the 1.5 read path: plate, Dend, Condition, inner flag, thickness,
        /// width, shop member, shop field.
        /// </summary>
        protected override void WriteRecord(StreamWriter sw)
        {
            Plate.Write(sw);
            sw.WriteLine(Dend);
            sw.WriteLine((int)Condition);
            sw.WriteLine(m_hasInnerPlates);
            sw.WriteLine(InnerPlateThickness);
            sw.WriteLine(InnerPlateWidth);
            sw.WriteLine((int)ShopMember);
            sw.WriteLine((int)ShopField);
        }

        #endregion
    }
}
