/*
 * Holds one backing plate entry of the structure file and moves it to and from a text stream, one
 * value per line. ReadRecord and WriteRecord walk the same nine fields in the same order:
 * category, presence flag, grade, top and bottom bolt rows, lengths above and below, width and
 * thickness. The four offsets live only in memory, because neither method reads or writes them.
 * Length is computed from the two Y offsets on demand. KeyWord is derived from the category
 * through GetKeyWord.
 */
using System;
using System.IO;

namespace ObneLin.Records
{
    /// <summary>
    /// Structure File の BackingPlate に対応したクラス
    /// </summary>
    public class StruCntBackingPlateRec : StruCntRecord
    {
        private RIB_BACKING_PLATE_CATEGORY m_Category;	// 1.0
        /// <summary>
        /// Kept as an integer so it can be written as 0 or 1. The Present property reports true
        /// only for exactly 1, so a file value such as 2 reads as false but is written back
        /// unchanged.
        /// </summary>
        private Int32 m_Present;						// 1.0
        private double m_YOffsetUp;						// 1.0
        private double m_YOffsetLo;						// 1.0
        private double m_WebOffsetFront;				// 1.0
        private double m_WebOffsetBack;					// 1.0
        private Int32 m_TopBoltRow;						// 1.0
        private Int32 m_BotBoltRow;						// 1.0
		private double m_LenAbove;						// 1.0
		private double m_LenBelow;						// 1.0
        private double m_W;                             // 1.0
        private double m_T;                             // 1.0
        private string m_Grade;							// 1.0

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="category">種類</param>
        public StruCntBackingPlateRec( RIB_BACKING_PLATE_CATEGORY category )
        {
            m_Category = category;
            m_Present = 0;
            // Grade starts as the literal text "null", which WriteRecord emits as is when no grade
            // was assigned.
            m_Grade = "null";
			m_TopBoltRow = m_BotBoltRow = 0;
			m_LenAbove = m_LenBelow = m_W = m_T = 0.0;
        }


        /* プロパティ */

        // 種類
        public RIB_BACKING_PLATE_CATEGORY Category { get { return m_Category; } set { m_Category = value; } }
        // 存在フラグ
        public bool Present { get { return (m_Present == 1); } set { m_Present = (value ? 1 : 0); } }
        // Offset 上
        public double YOffsetUp { get { return m_YOffsetUp; } set { m_YOffsetUp = value; } }
        // Offset 下
        public double YOffsetLo { get { return m_YOffsetLo; } set { m_YOffsetLo = value; } }
        // Web側 Offset Front
        public double WebOffsetFront { get { return m_WebOffsetFront; } set { m_WebOffsetFront = value; } }
        // Web側 Offset Back
        public double WebOffsetBack { get { return m_WebOffsetBack; } set { m_WebOffsetBack = value; } }
        // 高さ
        public double Length { get { return Math.Abs( m_YOffsetUp - m_YOffsetLo ); } }
        // 片側の長さ
        public int TopBoltRow { get { return m_TopBoltRow; } set { m_TopBoltRow = value; } }
        public int BotBoltRow { get { return m_BotBoltRow; } set { m_BotBoltRow = value; } }
        public double LenAbove { get { return m_LenAbove; } set { m_LenAbove = value; } }
        public double LenBelow { get { return m_LenBelow; } set { m_LenBelow = value; } }
        // 幅
        public double Width { get { return m_W; } set { m_W = value; } }
        // 厚さ
        public double Thickness { get { return m_T; } set { m_T = value; } }
        // 材質
        public string Grade { get { return m_Grade; } set { m_Grade = value; } }

        /* 親クラスの抽象プロパティをオーバーライド */

        // キーワード
        public override string KeyWord { get { return GetKeyWord( m_Category ); } }
        // バージョン
        public override string Version { get { return "1.0"; } }


        /* 親クラスの抽象メソッドをオーバーライド */

        // Record の読込
        protected override void ReadRecord( StreamReader sr )
        {
			// The order here must match WriteRecord line for line, since values carry no labels.
			// No version is consulted, so this is the only layout understood.
			m_Category		= (RIB_BACKING_PLATE_CATEGORY)StruCntReaderWriter.ReadLineInt( sr );
			m_Present		= StruCntReaderWriter.ReadLineInt( sr );
			// Grade is taken as raw text, including the "null" placeholder. At end of stream
			// ReadLine gives null here.
			m_Grade         = sr.ReadLine();
			m_TopBoltRow	= StruCntReaderWriter.ReadLineInt( sr );
			m_BotBoltRow	= StruCntReaderWriter.ReadLineInt( sr );
			m_LenAbove		= StruCntReaderWriter.ReadLineDouble( sr );
			m_LenBelow		= StruCntReaderWriter.ReadLineDouble( sr );
			m_W				= StruCntReaderWriter.ReadLineDouble( sr );
			m_T				= StruCntReaderWriter.ReadLineDouble( sr );
        }

        // Record の書込
        protected override void WriteRecord( StreamWriter sw )
        {
             sw.WriteLine( (Int32)m_Category );
			 sw.WriteLine( m_Present );
			 sw.WriteLine( m_Grade );
			 sw.WriteLine( m_TopBoltRow );
			 sw.WriteLine( m_BotBoltRow );
			 sw.WriteLine( m_LenAbove );
			 sw.WriteLine( m_LenBelow );
			 sw.WriteLine( m_W );
			 sw.WriteLine( m_T );
        }

        /* 固有関数 */

        // キーワードを返す
        public static string GetKeyWord( RIB_BACKING_PLATE_CATEGORY category )
        {
            // Left and Right get their own keywords. Any other value, including one cast from an
            // unexpected integer in the file, falls to the UNDEFINED keyword.
            switch ( category )
            {
                case RIB_BACKING_PLATE_CATEGORY.Left:
                    return "BACKING_PLATE_LEFT";
                case RIB_BACKING_PLATE_CATEGORY.Right :
                    return "BACKING_PLATE_RIGHT";
                default:
                    return "BACKING_PLATE_UNDEFINED";
            }
        }
    }
}
