using System;
using System.Linq;
using System.IO;

namespace ObneLin.Records
{
    /// <summary>
    /// Structure File の Transverse に対応したクラス
    /// </summary>
    public class StruCntTransverseRec : StruCntRecord
    {
        private TRANSVERSE_CATEGORY m_Category;		// 1.0
        /// <summary>
        /// Stored as an integer; Present is true only for exactly 1 and writes back 0 or 1.
        /// </summary>
        private Int32 m_Present;					// 1.0
        private TRANSVERSE_DEPTH_TYPE m_DepthType;	// 1.3
        private TRANSVERSE_FLUSH m_Flush;			// 1.1
        private TRANS_REF_LINE m_Orient;            // 1.3
        private double m_YOffsetLeft;				// 1.0
        private double m_YOffsetRight;				// 1.0
        private double m_WebOffsetFront;			// 1.0
        private double m_WebOffsetBack;				// 1.0
        private double m_L;							// 1.2
        private double m_W;							// 1.2
        private double m_T;							// 1.2
        private double m_Cl;						// 1.2
        private string m_Grade;						// 1.2
        private string m_SpecW;						// 1.2
        private string m_SpecF;						// 1.2
        private double m_LegSizeW;					// 1.2
        private double m_LegSizeF;					// 1.2
        private WELD_TYPE m_WeldTypeWFront;			// 1.0
        private WELD_TYPE m_WeldTypeWBack;			// 1.0
        private WELD_TYPE m_WeldTypeF;              // 1.2

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="category">種類</param>
        public StruCntTransverseRec( TRANSVERSE_CATEGORY category )
        {
            m_Category = category;
            m_Present = 0;
			// Flush starts at Default because 1.0 records have no flush line and ReadRecord leaves
			// it untouched for them. DepthType and Orient start at their enum zero value.
			m_Flush = TRANSVERSE_FLUSH.Default;
            m_Grade = "null";
            m_L = m_W = m_T = m_Cl = 0.0;
            m_SpecW = m_SpecF = "null";
            m_LegSizeF = m_LegSizeW = 0.0;
            m_WeldTypeWFront = m_WeldTypeWBack = m_WeldTypeF = WELD_TYPE.Unknown;
        }


        /* プロパティ */

        // 種類
        public TRANSVERSE_CATEGORY Category { get { return m_Category; } }
        // 存在フラグ
        public bool Present { get { return (m_Present == 1); } set { m_Present = (value ? 1 : 0); } }
        // 開始・終点部材端面の取り方
        public TRANSVERSE_DEPTH_TYPE DepthType
        {
            get { return m_DepthType; }
            set { m_DepthType = value; }
        }
        // 切込み方向
        public TRANSVERSE_FLUSH Flush { get { return m_Flush; } set { m_Flush = value; } }
        // 縦リブの勾配を考慮するか否かを判定
        public TRANS_REF_LINE Orient { get { return m_Orient; } set { m_Orient = value; } }
        // Y方向オフセット（左）
        public double YOffsetLeft { get { return m_YOffsetLeft; } set { m_YOffsetLeft = value; } }
        // Y方向オフセット（右）
        public double YOffsetRight { get { return m_YOffsetRight; } set { m_YOffsetRight = value; } }
        // Web Front側オフセット
        public double WebOffsetFront { get { return m_WebOffsetFront; } set { m_WebOffsetFront = value; } }
        // Web Back側オフセット
        public double WebOffsetBack { get { return m_WebOffsetBack; } set { m_WebOffsetBack = value; } }
        // 角度
        public virtual double Angle(double length_hor)
		{
			// When Orient is neither UpToLo nor LoToUp, the angle is simply atan((left - right) /
			// length_hor). For example, left 30, right 10 and length 100 give atan(0.2), about
			// 0.197 rad.
			double y_left = this.YOffsetLeft;
			double y_right = this.YOffsetRight;
			if(this.Orient==TRANS_REF_LINE.UpToLo ||
				this.Orient==TRANS_REF_LINE.LoToUp){ // 縦リブの勾配を考慮する場合
				// With UpToLo, the left end moves down and the right end up by half the root;
				// LoToUp does the reverse.
				int sign = this.Orient==TRANS_REF_LINE.UpToLo ? 1 : -1;

				double h = Math.Abs(this.YOffsetLeft-this.YOffsetRight);
				// The quadratic a·x² + b·x + c = 0 is built from h, the offset height difference,
				// and the thickness. Its larger root becomes the extra vertical spread applied to
				// the two ends. Example: length 100, thickness 10 and equal offsets give a = 99, b
				// = 0, c = -10000, and a root of about 10.05.
				double a = length_hor*length_hor/(this.Thickness*this.Thickness)-1.0;
				double b = 2.0*h;
				double c = -length_hor*length_hor-h*h;
				double discriminant = b*b-4.0*a*c; // 判別式
				// A negative discriminant, or a zero leading term (length_hor equal to the
				// thickness), yields 0.0 instead of an angle.
				bool solvable = discriminant>=0.0 && a != 0.0; // 実数根を持つか否か
				if( !solvable ) return 0.0; // この場合に関しては本来UnSolvableとしたいが勾配が入っていなかった昔の不具合をなるべく引き継ごうとする．

				double x0y0, y2y3;
				// Math.Max keeps the larger root whatever the sign of a.
				double x2x3 = Math.Max((-b-Math.Sqrt(discriminant))/(2.0*a),(-b+Math.Sqrt(discriminant))/(2.0*a));
				x0y0 = this.YOffsetLeft - sign*x2x3/2.0;
				y2y3 = this.YOffsetRight + sign*x2x3/2.0;

				y_left = x0y0;
				y_right = y2y3;
			}

			// Continuing the example with UpToLo, the ends become -5.025 and 5.025, giving
			// atan(-0.1005), about -0.100 rad.
			return Math.Atan( (y_left - y_right) / length_hor );
		}
        // 長さ
        public double Length { get { return m_L; } set { m_L = value; } }
        // 幅
        public double Width { get { return m_W; } set { m_W = value; } }
        // 厚さ
        public double Thickness { get { return m_T; } set { m_T = value; } }
        // 切り欠き高さ(Cut)
        public double Cl { get { return m_Cl; } set { m_Cl = value; } }
        // 材質
        public string Grade { get { return m_Grade; } set { m_Grade = value; } }
        // Web側規格
        public string SpecW { get { return m_SpecW; } set { m_SpecW = value; } }
        // Flange側規格
        public string SpecF { get { return m_SpecF; } set { m_SpecF = value; } }
        // Web側脚長
        public double LegSizeW { get { return m_LegSizeW; } set { m_LegSizeW = value; } }
        // Flange側脚長
        public double LegSizeF { get { return m_LegSizeF; } set { m_LegSizeF = value; } }
        // WebF側溶接方法
        public WELD_TYPE WeldTypeWFront { get { return m_WeldTypeWFront; } set { m_WeldTypeWFront = value; } }
        // WebB側溶接方法
        public WELD_TYPE WeldTypeWBack { get { return m_WeldTypeWBack; } set { m_WeldTypeWBack = value; } }
        // Flange側溶接方法
        public WELD_TYPE WeldTypeF { get { return m_WeldTypeF; } set { m_WeldTypeF = value; } }


        /* 親クラスの抽象プロパティをオーバーライド */

        // キーワード
        public override string KeyWord { get { return GetKeyWord( m_Category ); } }
        // バージョン
        public override string Version { get { return "1.2"; } }


        /* 親クラスの抽象メソッドをオーバーライド */

        // Record の読込
        protected override void ReadRecord( StreamReader sr )
        {
			// Category and the presence flag come first in every layout. The category read here
			// replaces the one given to the constructor, and KeyWord follows it.
			m_Category = (TRANSVERSE_CATEGORY)StruCntReaderWriter.ReadLineInt( sr );
			m_Present  = StruCntReaderWriter.ReadLineInt( sr );
			// Each optional block is guarded by the record version. A 1.0 record is four lines
			// (category, presence and the two web weld types); 1.1 adds flush, and 1.2 adds the
			// eleven lines below.
			if(ReadedVersion() > 1.0 ){
				m_Flush = (TRANSVERSE_FLUSH)StruCntReaderWriter.ReadLineInt( sr );
			}
			if(ReadedVersion() > 1.1){
				Grade 		= sr.ReadLine();
                // Grade is kept upper-cased, so lower-case text in the file comes back changed
                // after one load. If ReadLine returns null at end of stream, ToUpper throws.
                Grade       = Grade.ToUpper(); // 材料の文字列は大文字に変換/2012/03/05

				m_DepthType = (TRANSVERSE_DEPTH_TYPE)StruCntReaderWriter.ReadLineInt( sr );
				Length		= StruCntReaderWriter.ReadLineDouble( sr );
				Width		= StruCntReaderWriter.ReadLineDouble( sr );
				Thickness	= StruCntReaderWriter.ReadLineDouble( sr );
				Cl			= StruCntReaderWriter.ReadLineDouble( sr );
				SpecW		= sr.ReadLine();
				LegSizeW	= StruCntReaderWriter.ReadLineDouble( sr );
				SpecF		= sr.ReadLine();
				LegSizeF	= StruCntReaderWriter.ReadLineDouble( sr );
				WeldTypeF	= (WELD_TYPE)StruCntReaderWriter.ReadLineInt( sr );
			}
			// The two web weld types close every layout, which is why they are read after the
			// versioned blocks.
			WeldTypeWFront = (WELD_TYPE)StruCntReaderWriter.ReadLineInt( sr );
			WeldTypeWBack  = (WELD_TYPE)StruCntReaderWriter.ReadLineInt( sr );
        }
        // Record の書込
        protected override void WriteRecord( StreamWriter sw )
        {
            // Always writes all sixteen lines in the 1.2 order. The Morris subclass appends after
            // the last one, so any line added here shifts its fields too.
            sw.WriteLine( (Int32)m_Category );
			sw.WriteLine( m_Present );
			sw.WriteLine( (Int32)m_Flush );
			sw.WriteLine( Grade );
			sw.WriteLine( (Int32)m_DepthType );
			sw.WriteLine( Length );
			sw.WriteLine( Width );
			sw.WriteLine( Thickness );
			sw.WriteLine( Cl );
			sw.WriteLine( SpecW );
			sw.WriteLine( LegSizeW );
			sw.WriteLine( SpecF );
			sw.WriteLine( LegSizeF );
			sw.WriteLine( (Int32)WeldTypeF );
			sw.WriteLine( (Int32)WeldTypeWFront );
			sw.WriteLine( (Int32)WeldTypeWBack );
        }

        /* 固有関数 */

        // キーワードを返す
        public static string GetKeyWord( TRANSVERSE_CATEGORY category )
        {
            // Each of the sixteen named categories has its own keyword; any other value gets the
            // UNDEFINED keyword.
            switch ( category )
            {
                case TRANSVERSE_CATEGORY.LeftTop:
                    return "TRANSVERSE_STIFFENER_TOPL";
                case TRANSVERSE_CATEGORY.LeftBottom:
                    return "TRANSVERSE_STIFFENER_BOTL";
                case TRANSVERSE_CATEGORY.RightTop:
                    return "TRANSVERSE_STIFFENER_TOPR";
                case TRANSVERSE_CATEGORY.RightBottom:
                    return "TRANSVERSE_STIFFENER_BOTR";
                case TRANSVERSE_CATEGORY.BothTop:
                    return "TRANSVERSE_STIFFENER_BTOP";
                case TRANSVERSE_CATEGORY.BothBottom:
                    return "TRANSVERSE_STIFFENER_BBOT";
                case TRANSVERSE_CATEGORY.LTpToRBtm:
                    return "TRANSVERSE_STIFFENER_LT2RB";
                case TRANSVERSE_CATEGORY.LBtmToRTp:
                    return "TRANSVERSE_STIFFENER_LB2RT";
                case TRANSVERSE_CATEGORY.BothTopSlp:
                    return "TRANSVERSE_STIFFENER_BTS";
                case TRANSVERSE_CATEGORY.BothBottomSlp:
                    return "TRANSVERSE_STIFFENER_BBS";
                case TRANSVERSE_CATEGORY.LTpToRBtmSlp:
                    return "TRANSVERSE_STIFFENER_LTRBS";
                case TRANSVERSE_CATEGORY.LBtmToRTpSlp:
                    return "TRANSVERSE_STIFFENER_LBRTS";
                case TRANSVERSE_CATEGORY.NStiffener:
                    return "TRANSVERSE_STIFFENER_N";
                case TRANSVERSE_CATEGORY.KStiffener:
                    return "TRANSVERSE_STIFFENER_K";
                case TRANSVERSE_CATEGORY.CapPlate:
                    return "TRANSVERSE_STIFFENER_CAPPLATE";
                case TRANSVERSE_CATEGORY.Morris :
					return "TRANSVERSE_STIFFENER_MORRIS";
                default:
                    return "TRANSVERSE_STIFFENER_UNDEFINED";
            }
        }
    }
}
