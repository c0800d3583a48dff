/*
 * Records a column web plate: the plate, end distance, condition, web side, shop member and shop
 * or field choice. ReadRecord sets defaults first, then either converts the 1.0 layout or reads
 * the later layout with fields gated by version. WriteRecord always emits the 1.3 sequence.
 */
using System;
using System.IO;
using ObneLin.Entities;

namespace ObneLin.Records
{
    public class StruCntPlateColumnWebRec : StruCntRecord
    {
        private StruCntPlate m_Plate;
        private double m_dend;
        private CONDITION_FLAGS m_Condition;
        private WEB_SIDE_FLAG m_Side;
        private MEMBER_TYPE m_ShopMember;
        private SHOP_FIELD_TYPE m_ShopField;

        public StruCntPlateColumnWebRec()
        {
            m_Plate = new StruCntPlate();
            m_dend = 0.0;
            m_Condition = CONDITION_FLAGS.UNKNOWN;
            m_Side = WEB_SIDE_FLAG.UNDEFINED;
            m_ShopMember = MEMBER_TYPE.UNDEFINDED;
            m_ShopField = SHOP_FIELD_TYPE.SHOP;
        }

        public StruCntPlate Plate { get { return m_Plate; } set { m_Plate = value; } }
        public double Dend { get { return m_dend; } set { m_dend = value; } }
        public CONDITION_FLAGS Condition { get { return m_Condition; } set { m_Condition = value; } }
        public WEB_SIDE_FLAG Side { get { return m_Side; } set { m_Side = value; } }
        public MEMBER_TYPE ShopMember { get { return m_ShopMember; } set { m_ShopMember = value; } }
        public SHOP_FIELD_TYPE ShopField { get { return m_ShopField; } set { m_ShopField = value; } }

        #region StruCntRecord Members

        public override string KeyWord { get { return "PLATE_COLUMN_WEB"; } }

        public override string Version { get { return "1.3"; } }

        protected override void ReadRecord(StreamReader sr)
        {
            // index version default
            Condition = CONDITION_FLAGS.BOLTED;
            // Together with the BOLTED condition set above, these defaults remain for versions
            // before 1.2, which do not store Side or ShopMember.
            Side = WEB_SIDE_FLAG.BOTH_SIDES;
            ShopMember = MEMBER_TYPE.COLUMN_BELOW;

            m_Plate.Read(sr);

            // Only a stored version of exactly 1.0 uses the pair of distances. Every other version
            // reads Dend and Condition directly.
            if (ReadedVersion() == 1.0)
            {
                double dtop = StruCntReaderWriter.ReadLineDouble(sr);
                double dend = StruCntReaderWriter.ReadLineDouble(sr);
                // Example: dtop 80 and dend 20 give a plate height of 100 with a Dend of 20, and
                // Condition stays BOLTED.
                m_Plate.Height = dtop + dend;
                Dend = dend;
            }
            else
            {
                Dend = StruCntReaderWriter.ReadLineDouble(sr);
                Condition = (CONDITION_FLAGS)StruCntReaderWriter.ReadLineInt(sr);

                if (ReadedVersion() > 1.1)
                {
                    // version of SOLRAVEL 2.x
                    Side = (WEB_SIDE_FLAG)StruCntReaderWriter.ReadLineInt(sr);
                    ShopMember = (MEMBER_TYPE)StruCntReaderWriter.ReadLineInt(sr);
                }

                // ShopField appears from 1.3. Older records keep its current value.
                if (ReadedVersion() > 1.2)
                {
                    ShopField = (SHOP_FIELD_TYPE)StruCntReaderWriter.ReadLineInt(sr);
                }
            }
        }

        /// <summary>
        /// The order matches the 1.3 read path: plate, Dend, Condition, Side, shop member, shop
        /// field.
        /// </summary>
        protected override void WriteRecord(StreamWriter sw)
        {
            Plate.Write(sw);
            sw.WriteLine(Dend);
            sw.WriteLine((int)Condition);
            sw.WriteLine((int)Side);
            sw.WriteLine((int)ShopMember);
            sw.WriteLine((int)ShopField);
        }

        #endregion
    }
}
