/*
 * Records a column flange plate with its end distance, condition, web side, shop member, shop or
 * field choice and inner plate data. ReadRecord first sets defaults for values that older layouts
 * lack. It then either converts the 1.0 layout, which stores top and end distances, or reads the
 * later layout with fields gated by version. WriteRecord always emits the 1.4 sequence.
 */
using System;
using System.IO;
using ObneLin.Entities;

namespace ObneLin.Records
{
    public class StruCntPlateColumnFlangeRec : StruCntRecord
    {
        private StruCntPlate m_Plate;
        private double m_Dend;
        private CONDITION_FLAGS m_Condition;
        private WEB_SIDE_FLAG m_Side;
        private MEMBER_TYPE m_ShopMember;
        private SHOP_FIELD_TYPE m_ShopField;

        // internal plates
        private int m_hasInnerPlates;
        private double m_InnerPlateT;
        private double m_InnerPlateW;

        public StruCntPlateColumnFlangeRec()
        {
            m_Plate = new StruCntPlate();
            m_InnerPlateW = m_InnerPlateT = m_Dend = 0.0;
            m_Condition = CONDITION_FLAGS.UNKNOWN;
            m_hasInnerPlates = 0;
            m_Side = WEB_SIDE_FLAG.UNDEFINED;
            m_ShopMember = MEMBER_TYPE.UNDEFINDED;
            m_ShopField = SHOP_FIELD_TYPE.SHOP;
        }

        public StruCntPlate Plate { get { return m_Plate; } set { m_Plate = value; } }
        public double Dend { get { return m_Dend; } set { m_Dend = value; } }
        public CONDITION_FLAGS Condition { get { return m_Condition; } set { m_Condition = value; } }
        public WEB_SIDE_FLAG Side { get { return m_Side; } set { m_Side = value; } }
        public MEMBER_TYPE ShopMember { get { return m_ShopMember; } set { m_ShopMember = value; } }
        public SHOP_FIELD_TYPE ShopField { get { return m_ShopField; } set { m_ShopField = value; } }

        //new dwg
        public bool HasInnerPlates
        {
            get { return m_hasInnerPlates == 1; }
            set { m_hasInnerPlates = value ? 1 : 0; }
        }
        public double InnerPlateThickness { get { return m_InnerPlateT; } set { m_InnerPlateT = value; } }
        public double InnerPlateWidth { get { return m_InnerPlateW; } set { m_InnerPlateW = value; } }

        #region StruCntRecord Members

        public override string KeyWord { get { return "PLATE_COLUMN_FLANGE"; } }

        public override string Version { get { return "1.4"; } }
       
        protected override void ReadRecord(StreamReader sr)
        {
            // index version default
            Condition = CONDITION_FLAGS.BOLTED;
            // Together with the BOLTED condition set just above, these defaults remain for any
            // version that does not store Side and ShopMember, which means every version before
            // 1.2.
            Side = WEB_SIDE_FLAG.BOTH_SIDES;
            ShopMember = MEMBER_TYPE.COLUMN_BELOW;

            m_Plate.Read(sr);

            // This is an exact equality test: only a stored version of precisely 1.0 takes this
            // branch, and any other value uses the later layout.
            if (ReadedVersion() == 1.0)
            {
                double dtop = StruCntReaderWriter.ReadLineDouble(sr);
                double dend = StruCntReaderWriter.ReadLineDouble(sr);
                // Any nonzero integer sets the flag, and the setter stores it as 1.
                HasInnerPlates = StruCntReaderWriter.ReadLineInt(sr) != 0;
                InnerPlateThickness = StruCntReaderWriter.ReadLineDouble(sr);

                // The plate height is rebuilt from the two distances. Example: dtop 120 and dend
                // 30 give a Height of 150 and a Dend of 30.
                Plate.Height = dtop + dend;
                Dend = dend;
            }
            else
            {
                // version of dwgbuilder
                Dend = StruCntReaderWriter.ReadLineDouble(sr);
                Condition = (CONDITION_FLAGS)StruCntReaderWriter.ReadLineInt(sr);

                if (ReadedVersion() > 1.1)
                {
                    // version of SOLRAVEL 2.x
                    Side = (WEB_SIDE_FLAG)StruCntReaderWriter.ReadLineInt(sr);
                    ShopMember = (MEMBER_TYPE)StruCntReaderWriter.ReadLineInt(sr);
                }

                // new dwg records
                m_hasInnerPlates = StruCntReaderWriter.ReadLineInt(sr);
                // The inner flag above is stored raw, unlike in the 1.0 branch, so HasInnerPlates
                // is true only for exactly 1. The thickness follows in every version after 1.0.
                InnerPlateThickness = StruCntReaderWriter.ReadLineDouble(sr);
                // Width exists from 1.3 and ShopField from 1.4. Without them, these fields keep
                // their current values.
                if ( ReadedVersion() > 1.2 ) InnerPlateWidth = StruCntReaderWriter.ReadLineDouble(sr);

                if (ReadedVersion() > 1.3)
                {
                    ShopField = (SHOP_FIELD_TYPE)StruCntReaderWriter.ReadLineInt(sr);
                }
            }
        }

        /// <summary>
        /// The order matches the 1.4 read path: plate, Dend, Condition, Side, shop member, inner
        /// flag, thickness, width, shop field.
        /// </summary>
        protected override void WriteRecord(StreamWriter sw)
        {
            Plate.Write(sw);
            sw.WriteLine(Dend);
            sw.WriteLine((int)Condition);
            sw.WriteLine((int)Side);
            sw.WriteLine((int)ShopMember);

            sw.WriteLine(m_hasInnerPlates);
            sw.WriteLine(InnerPlateThickness);
            sw.WriteLine(InnerPlateWidth);

            sw.WriteLine((int)ShopField);
        }

        #endregion
    }
}
