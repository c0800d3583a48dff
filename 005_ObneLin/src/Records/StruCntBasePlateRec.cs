/*
 * Wraps one plate as a stream record; reading and writing hand off entirely to the plate itself,
 * so the record's line layout is exactly the plate's.
 */
using System;
using ObneLin.Entities;
using System.IO;

namespace ObneLin.Records
{
    public class StruCntBasePlateRec : StruCntRecord
    {
        #region Attributes
        private StruCntPlate m_Plate;
          #endregion

        #region Constructors

        public StruCntBasePlateRec()
        {
            // Created up front because ReadRecord fills this instance in place instead of building
            // a new plate.
            m_Plate = new StruCntPlate();
        }

        #endregion

        #region Properties

        public StruCntPlate Plate { get { return m_Plate; } set { m_Plate = value; } }

        #endregion
 
        #region StruCntRecord Members

        public override string KeyWord
        {
            get { return "BASE_PLATE"; }
        }

        public override string Version
        {
            get { return "1.0"; }
        }

        protected override void ReadRecord(StreamReader sr)
        {
            Plate.Read(sr);
        }

        protected override void WriteRecord(StreamWriter sw)
        {
            Plate.Write(sw);
        }


        #endregion

    }
}
