/*
 * Holds the general stiffener settings: two on/off flags and two shared templates, one with
 * transverse stiffener data and one with doubler plate data. ReadRecord fills the templates'
 * properties in place and WriteRecord writes the same properties in the same order. Only the
 * properties listed in those two methods are stored here.
 */
using System.IO;

namespace ObneLin.Records
{
	public class StruCntStiffenersRec : StruCntRecord
	{
		/// <summary>
		/// Both flags are stored as 0 or 1, and each reads as true only for exactly 1.
		/// </summary>
		private int m_UseTransverse;

		private int m_UseDoublerPlates;

		/// <summary>
		/// Public and created in the constructor. ReadRecord writes into the existing objects, so
		/// both must be non-null before a read.
		/// </summary>
		public StruCntTransverseRec transcommon;

		public StruCntDoublerPlateRec dpcommon;

		public bool UseTransverse
		{
			get
			{
				return m_UseTransverse == 1;
			}
			set
			{
				m_UseTransverse = (value ? 1 : 0);
			}
		}

		public bool UseDoublerPlates
		{
			get
			{
				return m_UseDoublerPlates == 1;
			}
			set
			{
				m_UseDoublerPlates = (value ? 1 : 0);
			}
		}

		public override string KeyWord
		{
			get
			{
				return "STIFFENERS_GENERAL_DATA";
			}
		}

		public override string Version
		{
			get
			{
				return "1.0";
			}
		}

		public StruCntStiffenersRec()
		{
			m_UseTransverse = 0;
			m_UseDoublerPlates = 0;
			// The LeftTop and Undefined categories are fixed here and are not stored in this
			// record.
			transcommon = new StruCntTransverseRec(TRANSVERSE_CATEGORY.LeftTop);
			dpcommon = new StruCntDoublerPlateRec(DOUBLER_PLATE_CATEGORY.Undefined);
		}

		/// <summary>
		/// Version 1.0 has a single layout, so there is no version branch. The order here must
		/// match WriteRecord line for line.
		/// </summary>
		protected override void ReadRecord(StreamReader sr)
		{
			m_UseTransverse = StruCntReaderWriter.ReadLineInt(sr);
			m_UseDoublerPlates = StruCntReaderWriter.ReadLineInt(sr);
			transcommon.Grade = sr.ReadLine();
			// Only the transverse grade is upper-cased. The weld specs and the doubler plate grade
			// are kept exactly as read.
			transcommon.Grade = transcommon.Grade.ToUpper();
			transcommon.DepthType = (TRANSVERSE_DEPTH_TYPE)StruCntReaderWriter.ReadLineInt(sr);
			transcommon.Length = StruCntReaderWriter.ReadLineDouble(sr);
			transcommon.Width = StruCntReaderWriter.ReadLineDouble(sr);
			transcommon.Thickness = StruCntReaderWriter.ReadLineDouble(sr);
			transcommon.Cl = StruCntReaderWriter.ReadLineDouble(sr);
			transcommon.SpecW = sr.ReadLine();
			transcommon.LegSizeW = StruCntReaderWriter.ReadLineDouble(sr);
			transcommon.SpecF = sr.ReadLine();
			transcommon.LegSizeF = StruCntReaderWriter.ReadLineDouble(sr);
			transcommon.WeldTypeWFront = (WELD_TYPE)StruCntReaderWriter.ReadLineInt(sr);
			transcommon.WeldTypeWBack = (WELD_TYPE)StruCntReaderWriter.ReadLineInt(sr);
			transcommon.WeldTypeF = (WELD_TYPE)StruCntReaderWriter.ReadLineInt(sr);
			// The doubler plate block starts right after the three transverse weld types.
			dpcommon.Grade = sr.ReadLine();
			dpcommon.Thickness = StruCntReaderWriter.ReadLineDouble(sr);
			dpcommon.SpecW = sr.ReadLine();
			dpcommon.LegSizeW = StruCntReaderWriter.ReadLineDouble(sr);
			dpcommon.SpecF = sr.ReadLine();
			dpcommon.LegSizeF = StruCntReaderWriter.ReadLineDouble(sr);
			dpcommon.WeldTypeW = (WELD_TYPE)StruCntReaderWriter.ReadLineInt(sr);
			dpcommon.WeldTypeF = (WELD_TYPE)StruCntReaderWriter.ReadLineInt(sr);
		}

		/// <summary>
		/// Enum values are written as ints so ReadRecord can cast them back.
		/// </summary>
		protected override void WriteRecord(StreamWriter sw)
		{
			sw.WriteLine(m_UseTransverse);
			sw.WriteLine(m_UseDoublerPlates);
			sw.WriteLine(transcommon.Grade);
			sw.WriteLine((int)transcommon.DepthType);
			sw.WriteLine(transcommon.Length);
			sw.WriteLine(transcommon.Width);
			sw.WriteLine(transcommon.Thickness);
			sw.WriteLine(transcommon.Cl);
			sw.WriteLine(transcommon.SpecW);
			sw.WriteLine(transcommon.LegSizeW);
			sw.WriteLine(transcommon.SpecF);
			sw.WriteLine(transcommon.LegSizeF);
			sw.WriteLine((int)transcommon.WeldTypeWFront);
			sw.WriteLine((int)transcommon.WeldTypeWBack);
			sw.WriteLine((int)transcommon.WeldTypeF);
			sw.WriteLine(dpcommon.Grade);
			sw.WriteLine(dpcommon.Thickness);
			sw.WriteLine(dpcommon.SpecW);
			sw.WriteLine(dpcommon.LegSizeW);
			sw.WriteLine(dpcommon.SpecF);
			sw.WriteLine(dpcommon.LegSizeF);
			sw.WriteLine((int)dpcommon.WeldTypeW);
			sw.WriteLine((int)dpcommon.WeldTypeF);
		}
	}
}
