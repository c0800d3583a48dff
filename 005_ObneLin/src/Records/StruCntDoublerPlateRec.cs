/*
 * Holds one doubler plate entry of the structure file and reads or writes it as one value per
 * line. WriteRecord always emits the 1.1 layout: sixteen lines, with the grade fifth. ReadRecord
 * picks a parser from the value of ReadedVersion. Records at 1.1 or above are read straight
 * through in the 1.1 order. Older ones go to TryCorrectReadRecord, which separates a true 1.0
 * record from one holding the 1.1 fields without a grade line. KeyWord is derived from the
 * category, and the read overwrites the category from the file.
 */
using System;
using System.IO;

namespace ObneLin.Records
{
    /// <summary>
    /// Structure File の DoublerPlate に対応したクラス
    /// version 	: "1.1"
    /// </summary>
    public class StruCntDoublerPlateRec : StruCntRecord
    {
        private DOUBLER_PLATE_CATEGORY m_Category;	// 1.0
        /// <summary>
        /// Stored as an integer; Present is true only for exactly 1.
        /// </summary>
        private Int32 m_Present;					// 1.0
        private WEB_SIDE_FLAG m_WebSide;			// 1.0
        private DOUBLER_TYPE m_Type;				// 1.0
        private double m_YOffsetUpLeft;				// 1.0
        private double m_YOffsetUpRight;			// 1.0
        private double m_YOffsetLoLeft;				// 1.0
        private double m_YOffsetLoRight;			// 1.0
        private double m_Hup;						// 1.0
        private double m_Hlo;						// 1.0
        /// <summary>
        /// Height is stored on its own and is not computed from Hup and Hlo.
        /// </summary>
        private double m_H;					// 1.0
        private double m_W;						// 1.0
        private double m_T;						// 1.1
        private string m_Grade;						// 1.1
        private string m_SpecW;						// 1.1
        private double m_LegSizeW;					// 1.1
        private WELD_TYPE m_WeldTypeW;				// 1.0
        private string m_SpecF;						// 1.1
        private double m_LegSizeF;					// 1.1
        private WELD_TYPE m_WeldTypeF;				// 1.0

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="category">種類</param>
        public StruCntDoublerPlateRec( DOUBLER_PLATE_CATEGORY category )
        {
            m_Category = category;
            m_Present = 0;
            m_WebSide = WEB_SIDE_FLAG.UNDEFINED;
            m_Type = DOUBLER_TYPE.Undefined;
            // Text fields start as the literal "null" and numbers as zero. A record read in the
            // 1.0 layout therefore still writes these placeholders for the fields that layout
            // lacks.
            m_Grade = "null";
            m_H = m_Hup = m_Hlo = m_W = m_T = 0.0;
            m_SpecW = m_SpecF = "null";
            m_LegSizeF = m_LegSizeW = 0.0;
            m_WeldTypeW = m_WeldTypeF = WELD_TYPE.Unknown;
        }


        /* プロパティ */

        // 種類
        public DOUBLER_PLATE_CATEGORY Category { get { return m_Category; } set { m_Category = value; } }
        // 存在フラグ
        public bool Present { get { return (m_Present == 1); } set { m_Present = (value ? 1 : 0); } }
        // Web Side フラグ
        public WEB_SIDE_FLAG WebSide { get { return m_WebSide; } set { m_WebSide = value; } }
        // タイプ
        public DOUBLER_TYPE Type { get { return m_Type; } set { m_Type = value; } }
        // Y方向オフセット（左上）
        public double YOffsetUpLeft { get { return m_YOffsetUpLeft; } set { m_YOffsetUpLeft = value; } }
        // Y方向オフセット（右上）
        public double YOffsetUpRight { get { return m_YOffsetUpRight; } set { m_YOffsetUpRight = value; } }
        // Y方向オフセット（左下）
        public double YOffsetLoLeft { get { return m_YOffsetLoLeft; } set { m_YOffsetLoLeft = value; } }
        // Y方向オフセット（右下）
        public double YOffsetLoRight { get { return m_YOffsetLoRight; } set { m_YOffsetLoRight = value; } }
        // 上高さ
        public double Hup { get { return m_Hup; } set { m_Hup = value; } }
        // 下高さ
        public double Hlo { get { return m_Hlo; } set { m_Hlo = value; } }
        // 高さ
        public double Height { get { return m_H; } set { m_H = value; } }
        // 幅
        public double Width { get { return m_W; } set { m_W = value; } }
        // 厚さ
        public double Thickness { get { return m_T; } set { m_T = value; } }
        // 材質
        public string Grade { get { return m_Grade; } set { m_Grade = value; } }
        // Web側規格
        public string SpecW { get { return m_SpecW; } set { m_SpecW = value; } }
        // Web側脚長
        public double LegSizeW { get { return m_LegSizeW; } set { m_LegSizeW = value; } }
        // Web側溶接方法
        public WELD_TYPE WeldTypeW { get { return m_WeldTypeW; } set { m_WeldTypeW = value; } }
        // Flange側規格
        public string SpecF { get { return m_SpecF; } set { m_SpecF = value; } }
        // Flange側脚長
        public double LegSizeF { get { return m_LegSizeF; } set { m_LegSizeF = value; } }
        // Flange側溶接方法
        public WELD_TYPE WeldTypeF { get { return m_WeldTypeF; } set { m_WeldTypeF = value; } }


        /* 親クラスの抽象プロパティをオーバーライド */

        // キーワード
        public override string KeyWord
        {
            get
            {
                // LeftRight maps to the web keyword. Values outside the three named categories map
                // to UNDEFINED.
                switch ( m_Category )
                {
                    case DOUBLER_PLATE_CATEGORY.LeftRight :
                        return "DOUBLER_PLATE_WEB";
                    case DOUBLER_PLATE_CATEGORY.Left:
                        return "DOUBLER_PLATE_LEFT";
                    case DOUBLER_PLATE_CATEGORY.Right:
                        return "DOUBLER_PLATE_RIGHT";
                    default:
                        return "DOUBLER_PLATE_UNDEFINED";
                }
            }
        }
        // バージョン
        public override string Version { get { return "1.1"; } }


        /* 親クラスの抽象メソッドをオーバーライド */

        // Record の読込
        private void TryCorrectReadRecord( StreamReader sr )
        {
            // Records labelled older than 1.1 may still hold the 1.1 layout minus the grade line;
            // lines nine and ten tell the two layouts apart.
            try
            {
                // The first eight lines are the same in both candidate layouts, so they are read
                // before the layout is decided.
                m_Category	 = (DOUBLER_PLATE_CATEGORY)StruCntReaderWriter.ReadLineInt( sr );
				m_Present	 = StruCntReaderWriter.ReadLineInt( sr );
				m_WebSide	 = (WEB_SIDE_FLAG)StruCntReaderWriter.ReadLineInt( sr );
				m_Type	 	 = (DOUBLER_TYPE)StruCntReaderWriter.ReadLineInt( sr );
                m_H		 	 = StruCntReaderWriter.ReadLineDouble( sr );
				m_Hup		 = StruCntReaderWriter.ReadLineDouble( sr );
				m_Hlo		 = StruCntReaderWriter.ReadLineDouble( sr );
				m_W	 		 = StruCntReaderWriter.ReadLineDouble( sr );
				// In the 1.0 layout lines nine and ten are the two weld types, both ints; in the
				// 1.1 layout they hold the thickness, possibly a whole number, and the Web spec text.
				string line9 = sr.ReadLine();
				string line10 = sr.ReadLine();
				int weldW, weldF;
				// The 1.0 layout is chosen only when both lines parse as integers. For example, a
				// thickness line "12" followed by spec text fails on the second line, so the 1.1
				// branch runs. Spec text that is itself a plain integer would send the record down
				// the 1.0 path.
				if ( Int32.TryParse( line9, System.Globalization.NumberStyles.Integer, StruCntReaderWriter.FormatProvider, out weldW ) && Int32.TryParse( line10, System.Globalization.NumberStyles.Integer, StruCntReaderWriter.FormatProvider, out weldF ) )
				{
					// On this path thickness, grade, specs and leg sizes keep the values they had
					// before the call, which are the constructor defaults on a fresh record.
					m_WeldTypeW  = (WELD_TYPE)weldW;
					m_WeldTypeF  = (WELD_TYPE)weldF;
				}
				else
				{
					// line9 has already been consumed, so its text is converted directly. A
					// non-numeric value raises a conversion exception that is not the
					// FORMAT_DOUBLE case, so the catch passes it on.
					m_T	 		 = Convert.ToDouble( line9, StruCntReaderWriter.FormatProvider );
					m_SpecW  	 = line10;
					m_LegSizeW 	 = StruCntReaderWriter.ReadLineDouble( sr );
					m_SpecF  	 = sr.ReadLine();
					m_LegSizeF 	 = StruCntReaderWriter.ReadLineDouble( sr );
					m_WeldTypeW  = (WELD_TYPE)StruCntReaderWriter.ReadLineInt( sr );
					m_WeldTypeF  = (WELD_TYPE)StruCntReaderWriter.ReadLineInt( sr );
				}
            }
            catch ( Exception ex )
            {
                // Read失敗
                if ( ex is ExceptionSolraVel && ((ExceptionSolraVel)ex).CodeSolraVel == EXCEPTION_SOLRAVEL.FORMAT_DOUBLE )
                {
                    // Recovery resumes reading at H and continues through the weld types in the
                    // 1.1 order, skipping the leading fields and the grade. No grade is assigned
                    // here, so m_Grade keeps its earlier value.
                    m_H		 	 = StruCntReaderWriter.ReadLineDouble( sr );
					m_Hup		 = StruCntReaderWriter.ReadLineDouble( sr );
					m_Hlo		 = StruCntReaderWriter.ReadLineDouble( sr );
					m_W	 		 = StruCntReaderWriter.ReadLineDouble( sr );
					m_T	 		 = StruCntReaderWriter.ReadLineDouble( sr );
					m_SpecW  	 = sr.ReadLine();
					m_LegSizeW 	 = StruCntReaderWriter.ReadLineDouble( sr );
                    m_SpecF  	 = sr.ReadLine();
					m_LegSizeF 	 = StruCntReaderWriter.ReadLineDouble( sr );
					m_WeldTypeW  = (WELD_TYPE)StruCntReaderWriter.ReadLineInt( sr );
					m_WeldTypeF  = (WELD_TYPE)StruCntReaderWriter.ReadLineInt( sr );
                }
                else
                {
                    // Any other failure goes back to the caller, and so does one raised inside the
                    // recovery reads above.
                    throw ex;
                }
            }
        }

        protected override void ReadRecord( StreamReader sr )
        {
            // The value from ReadedVersion picks the layout. Anything below 1.1, such as 1.0, goes
            // to the tolerant reader; 1.1 or above takes the last branch.
            if ( ReadedVersion() < 1.1)
            {
                TryCorrectReadRecord(sr);
            }
			else if ( ReadedVersion() == 1 )
			{
				m_Category	 = (DOUBLER_PLATE_CATEGORY)StruCntReaderWriter.ReadLineInt( sr );
				m_Present	 = StruCntReaderWriter.ReadLineInt( sr );
				m_WebSide	 = (WEB_SIDE_FLAG)StruCntReaderWriter.ReadLineInt( sr );
				m_Type	 	 = (DOUBLER_TYPE)StruCntReaderWriter.ReadLineInt( sr );
				m_H		 	 = StruCntReaderWriter.ReadLineDouble( sr );
				m_Hup		 = StruCntReaderWriter.ReadLineDouble( sr );
				m_Hlo		 = StruCntReaderWriter.ReadLineDouble( sr );
				m_W	 		 = StruCntReaderWriter.ReadLineDouble( sr );
				m_WeldTypeW  = (WELD_TYPE)StruCntReaderWriter.ReadLineInt( sr );
				m_WeldTypeF  = (WELD_TYPE)StruCntReaderWriter.ReadLineInt( sr );		
			}
			else
			{
				m_Category	 = (DOUBLER_PLATE_CATEGORY)StruCntReaderWriter.ReadLineInt( sr );
				m_Present	 = StruCntReaderWriter.ReadLineInt( sr );
				m_WebSide	 = (WEB_SIDE_FLAG)StruCntReaderWriter.ReadLineInt( sr );
				m_Type	 	 = (DOUBLER_TYPE)StruCntReaderWriter.ReadLineInt( sr );
                // Grade sits fifth, between the type and H. Moving it in either method would shift
                // every later line.
                m_Grade      = sr.ReadLine();
				m_H		 	 = StruCntReaderWriter.ReadLineDouble( sr );
				m_Hup		 = StruCntReaderWriter.ReadLineDouble( sr );
				m_Hlo		 = StruCntReaderWriter.ReadLineDouble( sr );
				m_W	 		 = StruCntReaderWriter.ReadLineDouble( sr );
				m_T	 		 = StruCntReaderWriter.ReadLineDouble( sr );
				m_SpecW  	 = sr.ReadLine();
				m_LegSizeW 	 = StruCntReaderWriter.ReadLineDouble( sr );
                m_SpecF  	 = sr.ReadLine();
				m_LegSizeF 	 = StruCntReaderWriter.ReadLineDouble( sr );
				m_WeldTypeW  = (WELD_TYPE)StruCntReaderWriter.ReadLineInt( sr );
				m_WeldTypeF  = (WELD_TYPE)StruCntReaderWriter.ReadLineInt( sr );
			}
        }

        // Record の書込
        protected override void WriteRecord( StreamWriter sw )
        {
            // Writes the same sixteen lines in the order the 1.1 branch of ReadRecord expects. A
            // record loaded from an older layout is therefore saved in the 1.1 order.
            sw.WriteLine( (Int32)m_Category );
			sw.WriteLine( m_Present );
			sw.WriteLine( (Int32)m_WebSide );
			sw.WriteLine( (Int32)m_Type );
            sw.WriteLine( m_Grade );
			sw.WriteLine( m_H );
			sw.WriteLine( m_Hup );
			sw.WriteLine( m_Hlo );
			sw.WriteLine( m_W );
			sw.WriteLine( m_T );
			sw.WriteLine( m_SpecW );
			sw.WriteLine( m_LegSizeW );
			sw.WriteLine( m_SpecF );
			sw.WriteLine( m_LegSizeF );
			sw.WriteLine( (Int32)m_WeldTypeW );
			sw.WriteLine( (Int32)m_WeldTypeF );
        }
    }
}
