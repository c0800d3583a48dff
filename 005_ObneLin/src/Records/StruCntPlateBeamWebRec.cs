/*
 * Records a beam web plate: the plate, top and end distances, connection condition, web side, shop
 * member and shop or field choice. Reading follows the stored version. Records that do not store
 * Side get it derived from Condition, and records that do store it get it from the stream. Writing
 * always emits the 1.3 sequence.
 */
using System;
using System.IO;
using ObneLin.Entities;

namespace ObneLin.Records
{
    public class StruCntPlateBeamWebRec : StruCntRecord
    {
        private StruCntPlate m_Plate;
        private double m_dtop;
        private double m_dend;
        private CONDITION_FLAGS m_Condition;
        private WEB_SIDE_FLAG m_Side;
        private MEMBER_TYPE m_ShopMember;
        private SHOP_FIELD_TYPE m_ShopField;

        public StruCntPlateBeamWebRec()
        {
            m_Plate = new StruCntPlate();
            m_dtop = m_dend = 0.0;
            m_Condition = CONDITION_FLAGS.UNKNOWN;
            m_Side = WEB_SIDE_FLAG.UNDEFINED;
            m_ShopMember = MEMBER_TYPE.UNDEFINDED;
            m_ShopField = SHOP_FIELD_TYPE.SHOP;
        }

        public StruCntPlate Plate { get { return m_Plate; } set { m_Plate = value; } }
        public double Dtop { get { return m_dtop; } set { m_dtop = value; } }
        public double Dend { get { return m_dend; } set { m_dend = value; } }
        public CONDITION_FLAGS Condition { get { return m_Condition; } set { m_Condition = value; } }
        public WEB_SIDE_FLAG Side { get { return m_Side; } set { m_Side = value; } }
        public MEMBER_TYPE ShopMember { get { return m_ShopMember; } set { m_ShopMember = value; } }
        public SHOP_FIELD_TYPE ShopField { get { return m_ShopField; } set { m_ShopField = value; } }

        #region StruCntRecord Members

        public override string KeyWord { get { return "PLATE_BEAM_WEB"; } }

        public override string Version { get { return "1.3"; } }

        protected override void ReadRecord(StreamReader sr)
        {
            m_Plate.Read(sr);

            // Dtop is present in every version, directly after the plate.
            Dtop = StruCntReaderWriter.ReadLineDouble(sr);
            // Version 1.0 records carry no Dend or Condition, so both keep their current values,
            // which are 0.0 and UNKNOWN on a new record.
            if (ReadedVersion() > 1.0)
            {
                Dend = StruCntReaderWriter.ReadLineDouble(sr);
                Condition = (CONDITION_FLAGS)StruCntReaderWriter.ReadLineInt(sr);
            }

            // Side is inferred from Condition. Front-side conditions give FRONT_SIDE, back-side
            // conditions give BACK_SIDE, and all others, including both-sides and unknown values,
            // give UNDEFINED. Example: a 1.1 record with FRONT_SIDE_WELDED ends with Side set to
            // FRONT_SIDE.
            switch (Condition)
            {
                case CONDITION_FLAGS.BOTH_SIDES_BOLTED:
                case CONDITION_FLAGS.BOTH_SIDES_WELDED:
                case CONDITION_FLAGS.BOLTED:
                case CONDITION_FLAGS.WELDED:
                case CONDITION_FLAGS.UNKNOWN:
                default:
                    {
                        Side = WEB_SIDE_FLAG.UNDEFINED;
                        break;
                    }
                case CONDITION_FLAGS.FRONT_SIDE_BOLTED:
                case CONDITION_FLAGS.FRONT_SIDE_WELDED:
                    {
                        Side = WEB_SIDE_FLAG.FRONT_SIDE;
                        break;
                    }
                case CONDITION_FLAGS.BACK_SIDE_BOLTED:
                case CONDITION_FLAGS.BACK_SIDE_WELDED:
                    {
                        Side = WEB_SIDE_FLAG.BACK_SIDE;
                        break;
                    }
            }

            // From 1.2 on, the stream stores Side explicitly, and it replaces the value derived
            // above.
            if (ReadedVersion() > 1.1)
            {
                Side = (WEB_SIDE_FLAG)StruCntReaderWriter.ReadLineInt(sr);
                ShopMember = (MEMBER_TYPE)StruCntReaderWriter.ReadLineInt(sr);
            }

            // ShopField appears from 1.3. Earlier records keep its current value, which is SHOP on
            // a new record.
            if (ReadedVersion() > 1.2)
            {
                ShopField = (SHOP_FIELD_TYPE)StruCntReaderWriter.ReadLineInt(sr);
            }
        }

        /// <summary>
        /// The order matches the 1.3 read path: plate, Dtop, Dend, Condition, Side, shop member,
        /// shop field.
        /// </summary>
        protected override void WriteRecord(StreamWriter sw)
        {
            Plate.Write(sw);
            sw.WriteLine(Dtop);
            sw.WriteLine(Dend);
            sw.WriteLine((int)Condition);
            sw.WriteLine((int)Side);
            sw.WriteLine((int)ShopMember);
            sw.WriteLine((int)ShopField);
        }

        #endregion
    }
}
