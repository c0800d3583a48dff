/*
 * Extends the transverse stiffener record, fixed to the Morris category, with a below bolt row and
 * distance. Both values are appended after the lines the base record writes.
 */
using System;
using System.IO;

namespace ObneLin.Records
{
    public class StruCntMorrisRec : StruCntTransverseRec
    {
        private Int32 m_BelowBoltRow;
        private double m_DistanceBelow;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public StruCntMorrisRec() : base( TRANSVERSE_CATEGORY.Morris ){
			m_BelowBoltRow = 0;
			m_DistanceBelow = 0.0;
		}


        /* プロパティ */
        public Int32 BelowBoltRow { get { return m_BelowBoltRow; } set { m_BelowBoltRow = value; } }
        public double DistanceBelow { get { return m_DistanceBelow; } set { m_DistanceBelow = value; } }

        /* 親クラスの抽象プロパティをオーバーライド */

        // バージョン
        public override string Version { get { return "1.3"; } }

        /* 親クラスの抽象メソッドをオーバーライド */

        // 読込
        protected override void ReadRecord( StreamReader sr )
        {
			base.ReadRecord(sr);
            // The two extra lines are read only for versions above 1.2. A record labelled 1.2 or
            // lower stops after the base fields and keeps the zero defaults.
            if (ReadedVersion() > 1.2)
			{
				BelowBoltRow = StruCntReaderWriter.ReadLineInt(sr);
				DistanceBelow = StruCntReaderWriter.ReadLineDouble(sr);
			}
        }
        // 書込
        protected override void WriteRecord( StreamWriter sw )
        {
            base.WriteRecord( sw );
			sw.WriteLine( BelowBoltRow );
			sw.WriteLine( DistanceBelow );
        }
    }
}
