/*
 * Holds the plate clearance data for one member type and face: a presence flag, a plate, a top
 * distance, a web side, and the shop member and shop-field type. It derives from
 * StruCntRecordBuilder, so its keyword is built from its prefix plus the member type and face, and
 * Import reads the header before calling ReadRecord. ReadRecord handles three stream layouts by
 * version, and WriteRecord always writes the 2.0 one.
 */
using System;
using System.IO;
using ObneLin.Entities;

namespace ObneLin.Records
{
    public class StruCntPlateClearenceRec : StruCntRecordBuilder
    {
        /// <summary>
        /// The parameterless form gives an undefined member type and face, whose key parts are
        /// empty, so the keyword is just the prefix.
        /// </summary>
        public StruCntPlateClearenceRec()
            : this(MEMBER_TYPE.UNDEFINDED, MEMBER_FACE.UNDEFINDED)
        {
            m_Present = 0;
            m_Plate = new StruCntPlate();
            m_ShopMember = MEMBER_TYPE.UNDEFINDED;
            m_ShopField = SHOP_FIELD_TYPE.FIELD_FREE;
            m_Side = WEB_SIDE_FLAG.UNDEFINED;
            m_dtop = 0;
        }
        public StruCntPlateClearenceRec(MEMBER_TYPE type, MEMBER_FACE face)
            : base(type, face)
        {
            m_Present = 0;
            m_Plate = new StruCntPlate();
            m_ShopMember = MEMBER_TYPE.UNDEFINDED;
            m_ShopField = SHOP_FIELD_TYPE.FIELD_FREE;
            m_Side = WEB_SIDE_FLAG.UNDEFINED;
            m_dtop = 0;
        }

        //Properties
        public Boolean Present
        {
            // Any nonzero stored value reads as true here, unlike the records that test for
            // exactly 1.
            get { return (m_Present == 0) ? false : true; }
            set { m_Present = (value == true) ? 1 : 0; }
        }
        public WEB_SIDE_FLAG Side
        {
            get { return m_Side; }
            set { m_Side = value; }
        }
        public double Dtop
        {
            get { return m_dtop; }
            set { m_dtop = value; }
        }
        public StruCntPlate Plate
        {
            get { return m_Plate; }
            set { m_Plate = value; }
        }
        public MEMBER_TYPE ShopMember
        {
            get { return m_ShopMember; }
            set { m_ShopMember = value; }
        }
        public SHOP_FIELD_TYPE ShopField
        {
            get { return m_ShopField; }
            set { m_ShopField = value; }
        }
        //IStruCntRecord implementation
        protected override string KeyWordRecord
        {
            // Combined by the base KeyWord; for example a left beam web gives PLATECLR_ + BEAMLEFT
            // + WEB = PLATECLR_BEAMLEFTWEB.
            get { return "PLATECLR_"; }
        }
        public override string Version
        {
            get { return "2.0"; }
        }

        //IStruCntRecord members
        protected override void ReadRecord(StreamReader sr)
        {
            m_Present = StruCntReaderWriter.ReadLineInt(sr);
            // Before 2.0 the plate was stored as grade and thickness only, so a new plate is built
            // from those two lines, and side and top distance get defaults.
            if (this.ReadedVersion() < 2.0)
            {
                Side = WEB_SIDE_FLAG.UNDEFINED;
                Plate = new StruCntPlate();
                Plate.Grade = sr.ReadLine().ToUpper();
                Plate.Thickness = StruCntReaderWriter.ReadLineDouble(sr);
                Dtop = 0;
            }
            else
            {
                // From 2.0 the plate reads itself into the existing object, which must not be
                // null.
                Plate.Read(sr);
                Dtop = StruCntReaderWriter.ReadLineDouble(sr);
                Side = (WEB_SIDE_FLAG)StruCntReaderWriter.ReadLineInt(sr);
            }

            //Added to version 1.5 THE MULTIPLICITY OF PLATECLR that share the 
            //the same web, must be considered only once.
            if (this.ReadedVersion() > 1.5)
            {
                // The test is strictly above 1.5: a 1.5 stream stops after the plate, and on a
                // fresh record the shop member stays undefined and the shop field stays
                // FIELD_FREE.
                ShopMember = (MEMBER_TYPE)StruCntReaderWriter.ReadLineInt(sr);
                ShopField = (SHOP_FIELD_TYPE)StruCntReaderWriter.ReadLineInt(sr);
            }
        }
        protected override void WriteRecord(StreamWriter sw)
        {
            sw.WriteLine(m_Present);
            m_Plate.Write(sw);
            sw.WriteLine(Dtop);
            sw.WriteLine((int)Side);
            sw.WriteLine((int)ShopMember);
            sw.WriteLine((int)ShopField);
        }

        //Internal members
        private int m_Present;
        private WEB_SIDE_FLAG m_Side;
        private double m_dtop;
        private StruCntPlate m_Plate;
        private MEMBER_TYPE m_ShopMember;
        private SHOP_FIELD_TYPE m_ShopField;
    }

}
