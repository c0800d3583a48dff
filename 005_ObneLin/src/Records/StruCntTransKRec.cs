/*
 * Adds a pair of lower-part Y offsets to the transverse stiffener record for the K category.
 * Reading and writing are inherited unchanged, so these offsets are not stored in the file.
 */
using System.IO;

namespace ObneLin.Records
{
    /// <summary>
    /// Structure File の Trans_K に対応したクラス
    /// </summary>
    public class StruCntTransKRec : StruCntTransverseRec
    {
        private double m_YOffsetLeftLoPart;			// 1.0
        private double m_YOffsetRightLoPart;		// 1.0

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public StruCntTransKRec() : base( TRANSVERSE_CATEGORY.KStiffener ) { }


        /* プロパティ */
        // 下リブの切込み方向
        public TRANS_REF_LINE OrientLoPart
        {
            // UpToLo maps to LowTangent; every other Orient value, LoToUp included, maps to
            // UpTangent.
            get { return Orient == TRANS_REF_LINE.UpToLo ? TRANS_REF_LINE.LowTangent : TRANS_REF_LINE.UpTangent; }  // 切込みが逆の関係
        }
        // 下リブのY方向オフセット（左）
        public double YOffsetLeftLoPart { get { return m_YOffsetLeftLoPart; } set { m_YOffsetLeftLoPart = value; } }
        // 下リブのY方向オフセット（右）
        public double YOffsetRightLoPart { get { return m_YOffsetRightLoPart; } set { m_YOffsetRightLoPart = value; } }
    }
}
