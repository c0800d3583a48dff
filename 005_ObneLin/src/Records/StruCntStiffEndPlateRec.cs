/*
 * Holds an end plate stiffener's presence flag, height, width, thickness, Ch, Cw, grade, weld
 * spec, leg size and weld type, and stores them as text lines. ReadRecord picks one of two layouts
 * by stored version: below 2.1 it reads the older order with extra lines, otherwise the current
 * order. WriteRecord writes only the current order, matching Version 2.1.
 */
using System.IO;

namespace ObneLin.Records
{
	public class StruCntStiffEndPlateRec : StruCntRecord
	{
		/// <summary>
		/// Written as 0 or 1. Present is true only for exactly 1.
		/// </summary>
		private int m_Present;

		private double m_H;

		private double m_W;

		private double m_T;

		private double m_CH;

		private double m_CW;

		private string m_Grade;

		private string m_Spec;

		private double m_LegSize;

		private WELD_TYPE m_WeldType;

		public bool Present
		{
			get
			{
				return m_Present == 1;
			}
			set
			{
				m_Present = (value ? 1 : 0);
			}
		}

		public double Height
		{
			get
			{
				return m_H;
			}
			set
			{
				m_H = value;
			}
		}

		public double Width
		{
			get
			{
				return m_W;
			}
			set
			{
				m_W = value;
			}
		}

		public double Thickness
		{
			get
			{
				return m_T;
			}
			set
			{
				m_T = value;
			}
		}

		public double Ch
		{
			get
			{
				return m_CH;
			}
			set
			{
				m_CH = value;
			}
		}

		public double Cw
		{
			get
			{
				return m_CW;
			}
			set
			{
				m_CW = value;
			}
		}

		public string Grade
		{
			get
			{
				return m_Grade;
			}
			set
			{
				m_Grade = value;
			}
		}

		public string Spec
		{
			get
			{
				return m_Spec;
			}
			set
			{
				m_Spec = value;
			}
		}

		public double LegSize
		{
			get
			{
				return m_LegSize;
			}
			set
			{
				m_LegSize = value;
			}
		}

		public WELD_TYPE WeldType
		{
			get
			{
				return m_WeldType;
			}
			set
			{
				m_WeldType = value;
			}
		}

		public override string KeyWord
		{
			get
			{
				return "STIFF_END_PLATE_";
			}
		}

		public override string Version
		{
			get
			{
				return "2.1";
			}
		}

		public StruCntStiffEndPlateRec()
		{
			m_Present = 0;
			m_Grade = "null";
			m_CW = 0.0;
			m_CH = 0.0;
			m_T = 0.0;
			m_W = 0.0;
			m_H = 0.0;
			m_Spec = "null";
			m_LegSize = 0.0;
			// The weld type starts as FILLET, not undefined.
			m_WeldType = WELD_TYPE.FILLET;
		}

		/// <summary>
		/// Older layout: the presence flag, one ignored line, the three dimensions, then the grade,
		/// Ch, Cw, spec, leg size and weld type, then two trailing ints that are discarded. Each
		/// ignored line must still be read so the next record starts at the right line.
		/// </summary>
		private void ReadOlderVersions(StreamReader sr)
		{
			m_Present = StruCntReaderWriter.ReadLineInt(sr);
			sr.ReadLine();
			Height = StruCntReaderWriter.ReadLineDouble(sr);
			Width = StruCntReaderWriter.ReadLineDouble(sr);
			Thickness = StruCntReaderWriter.ReadLineDouble(sr);
			Grade = sr.ReadLine();
			Grade = Grade.ToUpper();
			Ch = StruCntReaderWriter.ReadLineDouble(sr);
			Cw = StruCntReaderWriter.ReadLineDouble(sr);
			Spec = sr.ReadLine();
			LegSize = StruCntReaderWriter.ReadLineDouble(sr);
			WeldType = (WELD_TYPE)StruCntReaderWriter.ReadLineInt(sr);
			StruCntReaderWriter.ReadLineInt(sr);
			StruCntReaderWriter.ReadLineInt(sr);
		}

		protected override void ReadRecord(StreamReader sr)
		{
			// A stored version of 2.0, for example, is below 2.1 and takes the older path, then
			// returns so the newer reads do not run as well.
			if (ReadedVersion() < 2.1)
			{
				ReadOlderVersions(sr);
				return;
			}
			// In the current layout the grade comes right after the flag, and there are no ignored
			// lines.
			m_Present = StruCntReaderWriter.ReadLineInt(sr);
			Grade = sr.ReadLine();
			Grade = Grade.ToUpper();
			Height = StruCntReaderWriter.ReadLineDouble(sr);
			Width = StruCntReaderWriter.ReadLineDouble(sr);
			Thickness = StruCntReaderWriter.ReadLineDouble(sr);
			Ch = StruCntReaderWriter.ReadLineDouble(sr);
			Cw = StruCntReaderWriter.ReadLineDouble(sr);
			Spec = sr.ReadLine();
			LegSize = StruCntReaderWriter.ReadLineDouble(sr);
			WeldType = (WELD_TYPE)StruCntReaderWriter.ReadLineInt(sr);
		}

		/// <summary>
		/// Same order as the newer branch of ReadRecord. The spec is written as read, without
		/// upper-casing.
		/// </summary>
		protected override void WriteRecord(StreamWriter sw)
		{
			sw.WriteLine(m_Present);
			sw.WriteLine(Grade);
			sw.WriteLine(Height);
			sw.WriteLine(Width);
			sw.WriteLine(Thickness);
			sw.WriteLine(Ch);
			sw.WriteLine(Cw);
			sw.WriteLine(Spec);
			sw.WriteLine(LegSize);
			sw.WriteLine((int)WeldType);
		}
	}
}
