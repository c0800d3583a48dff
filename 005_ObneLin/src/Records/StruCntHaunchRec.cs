/*
 * Holds a haunch's type, nested haunch entity, grade, length and five weld type and size pairs,
 * derives haunch geometry from Length and a beam angle, and stores everything as text lines. The
 * geometry methods build on each other: the horizontal and vertical projections of Length feed X2h
 * and AngleH, and those feed LHaunchFlange. ReadRecord reads the weld block only for stored
 * versions above 2.0, while WriteRecord always writes it, matching Version 2.1.
 */
using ObneLin.Entities;
using System;
using System.IO;

namespace ObneLin.Records
{
	public class StruCntHaunchRec : StruCntRecord
	{
		private HAUNCH_TYPE m_Type;

		/// <summary>
		/// Created by the constructor and read and written in place in the middle of the record.
		/// Its Profile.Depth feeds X2h.
		/// </summary>
		private ObneLin.Entities.StruCntHaunch m_Haunch;

		private string m_Grade;

		private double m_Length;

		private string m_WeldSpec;

		private WELD_TYPE m_WeldType_HWeb2BeamFlange;

		private double m_WeldSize_HWeb2BeamFlange;

		private WELD_TYPE m_WeldType_HWeb2EndPlate;

		private double m_WeldSize_HWeb2EndPlate;

		private WELD_TYPE m_WeldType_HFlange2BeamFlange;

		private double m_WeldSize_HFlange2BeamFlange;

		private WELD_TYPE m_WeldType_HFlange2EndPlate;

		private double m_WeldSize_HFlange2EndPlate;

		private WELD_TYPE m_WeldType_HWeb2HFlange;

		private double m_WeldSize_HWeb2HFlange;

		public HAUNCH_TYPE Type
		{
			get
			{
				return m_Type;
			}
			set
			{
				m_Type = value;
			}
		}

		public ObneLin.Entities.StruCntHaunch Haunch
		{
			get
			{
				return m_Haunch;
			}
			set
			{
				m_Haunch = value;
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

		public double Length
		{
			get
			{
				return m_Length;
			}
			set
			{
				m_Length = value;
			}
		}

		public string WeldSpec
		{
			get
			{
				return m_WeldSpec;
			}
			set
			{
				m_WeldSpec = value;
			}
		}

		public WELD_TYPE WeldType_HWeb2BeamFlange
		{
			get
			{
				return m_WeldType_HWeb2BeamFlange;
			}
			set
			{
				m_WeldType_HWeb2BeamFlange = value;
			}
		}

		public double WeldSize_HWeb2BeamFlange
		{
			get
			{
				return m_WeldSize_HWeb2BeamFlange;
			}
			set
			{
				m_WeldSize_HWeb2BeamFlange = value;
			}
		}

		public WELD_TYPE WeldType_HWeb2EndPlate
		{
			get
			{
				return m_WeldType_HWeb2EndPlate;
			}
			set
			{
				m_WeldType_HWeb2EndPlate = value;
			}
		}

		public double WeldSize_HWeb2EndPlate
		{
			get
			{
				return m_WeldSize_HWeb2EndPlate;
			}
			set
			{
				m_WeldSize_HWeb2EndPlate = value;
			}
		}

		public WELD_TYPE WeldType_HFlange2BeamFlange
		{
			get
			{
				return m_WeldType_HFlange2BeamFlange;
			}
			set
			{
				m_WeldType_HFlange2BeamFlange = value;
			}
		}

		public double WeldSize_HFlange2BeamFlange
		{
			get
			{
				return m_WeldSize_HFlange2BeamFlange;
			}
			set
			{
				m_WeldSize_HFlange2BeamFlange = value;
			}
		}

		public WELD_TYPE WeldType_HFlange2EndPlate
		{
			get
			{
				return m_WeldType_HFlange2EndPlate;
			}
			set
			{
				m_WeldType_HFlange2EndPlate = value;
			}
		}

		public double WeldSize_HFlange2EndPlate
		{
			get
			{
				return m_WeldSize_HFlange2EndPlate;
			}
			set
			{
				m_WeldSize_HFlange2EndPlate = value;
			}
		}

		public WELD_TYPE WeldType_HWeb2HFlange
		{
			get
			{
				return m_WeldType_HWeb2HFlange;
			}
			set
			{
				m_WeldType_HWeb2HFlange = value;
			}
		}

		public double WeldSize_HWeb2HFlange
		{
			get
			{
				return m_WeldSize_HWeb2HFlange;
			}
			set
			{
				m_WeldSize_HWeb2HFlange = value;
			}
		}

		/// <summary>
		/// Takes beamangle in radians, as Math.Cos expects. For example, Length 1000 at 0.1 rad
		/// gives 1000·cos 0.1 ≈ 995.0.
		/// </summary>
		public double LengthHaunchHor(double beamangle)
		{
			return Length * Math.Cos(beamangle);
		}

		/// <summary>
		/// Vertical rise of Length. For example, 1000 at 0.1 rad gives 1000·sin 0.1 ≈ 99.83, and an
		/// angle of 0 gives 0.
		/// </summary>
		public double X1h(double beamangle)
		{
			return Length * Math.Sin(beamangle);
		}

		/// <summary>
		/// Adds the haunch profile depth to the rise. For example, depth 300 plus 99.83 gives
		/// 399.83.
		/// </summary>
		public double X2h(double beamangle)
		{
			return Haunch.Profile.Depth + X1h(beamangle);
		}

		/// <summary>
		/// Returns 0 when the horizontal length is not positive, which also catches NaN, so the
		/// division never runs on zero. Continuing the example, atan(399.83 / 995.0) ≈ atan(0.4018)
		/// ≈ 0.382 rad.
		/// </summary>
		public double AngleH(double beamangle)
		{
			double lengthHor = LengthHaunchHor(beamangle);
			return (!(lengthHor > 0.0)) ? 0.0 : Math.Atan(X2h(beamangle) / lengthHor);
		}

		/// <summary>
		/// Hypotenuse of the horizontal length and X2h. For example, 995.0 / cos 0.382 ≈ 1072.3,
		/// which equals √(995.0² + 399.83²). When AngleH falls back to 0, the result is just the
		/// horizontal length.
		/// </summary>
		public double LHaunchFlange(double beamangle)
		{
			return LengthHaunchHor(beamangle) / Math.Cos(AngleH(beamangle));
		}

		/// <summary>
		/// Base keyword. The left and right subclasses override it with HAUNCH_LEFT and
		/// HAUNCH_RIGHT.
		/// </summary>
		public override string KeyWord
		{
			get
			{
				return "HAUNCH_";
			}
		}

		public override string Version
		{
			get
			{
				return "2.1";
			}
		}

		/// <summary>
		/// Every weld joint starts as UNDEFINDED with size 0, and grade and weld spec start as the
		/// literal text "null".
		/// </summary>
		public StruCntHaunchRec()
		{
			m_Type = HAUNCH_TYPE.UNDEFINDED;
			m_Haunch = new ObneLin.Entities.StruCntHaunch();
			m_Grade = "null";
			m_Length = 0.0;
			m_WeldSpec = "null";
			WELD_TYPE noWeld = WELD_TYPE.UNDEFINDED;
			m_WeldType_HWeb2HFlange = noWeld;
			m_WeldType_HFlange2EndPlate = noWeld;
			m_WeldType_HFlange2BeamFlange = noWeld;
			m_WeldType_HWeb2EndPlate = noWeld;
			m_WeldType_HWeb2BeamFlange = noWeld;
			m_WeldSize_HWeb2HFlange = 0.0;
			m_WeldSize_HFlange2EndPlate = 0.0;
			m_WeldSize_HFlange2BeamFlange = 0.0;
			m_WeldSize_HWeb2EndPlate = 0.0;
			m_WeldSize_HWeb2BeamFlange = 0.0;
		}

		/// <summary>
		/// Haunch.Read consumes its own lines between the type and the grade, so the layout here
		/// depends on that entity's format.
		/// </summary>
		protected override void ReadRecord(StreamReader sr)
		{
			m_Type = (HAUNCH_TYPE)StruCntReaderWriter.ReadLineInt(sr);
			m_Haunch.Read(sr);
			m_Grade = sr.ReadLine();
			m_Grade = m_Grade.ToUpper();
			m_Length = StruCntReaderWriter.ReadLineDouble(sr);
			// Records stored at version 2.0 or lower have no weld block. Their weld fields keep
			// their current values, which are the constructor defaults on a new object.
			if (ReadedVersion() > 2.0)
			{
				m_WeldSpec = sr.ReadLine();
				m_WeldSpec = m_WeldSpec.ToUpper();
				m_WeldType_HWeb2BeamFlange = (WELD_TYPE)StruCntReaderWriter.ReadLineInt(sr);
				m_WeldSize_HWeb2BeamFlange = StruCntReaderWriter.ReadLineDouble(sr);
				m_WeldType_HWeb2EndPlate = (WELD_TYPE)StruCntReaderWriter.ReadLineInt(sr);
				m_WeldSize_HWeb2EndPlate = StruCntReaderWriter.ReadLineDouble(sr);
				m_WeldType_HFlange2BeamFlange = (WELD_TYPE)StruCntReaderWriter.ReadLineInt(sr);
				m_WeldSize_HFlange2BeamFlange = StruCntReaderWriter.ReadLineDouble(sr);
				m_WeldType_HFlange2EndPlate = (WELD_TYPE)StruCntReaderWriter.ReadLineInt(sr);
				m_WeldSize_HFlange2EndPlate = StruCntReaderWriter.ReadLineDouble(sr);
				m_WeldType_HWeb2HFlange = (WELD_TYPE)StruCntReaderWriter.ReadLineInt(sr);
				m_WeldSize_HWeb2HFlange = StruCntReaderWriter.ReadLineDouble(sr);
			}
		}

		/// <summary>
		/// Always writes the full layout including the weld block, so a record read at 2.0 is saved
		/// back with weld lines added.
		/// </summary>
		protected override void WriteRecord(StreamWriter sw)
		{
			sw.WriteLine((int)m_Type);
			m_Haunch.Write(sw);
			sw.WriteLine(m_Grade);
			sw.WriteLine(m_Length);
			sw.WriteLine(m_WeldSpec);
			sw.WriteLine((int)m_WeldType_HWeb2BeamFlange);
			sw.WriteLine(m_WeldSize_HWeb2BeamFlange);
			sw.WriteLine((int)m_WeldType_HWeb2EndPlate);
			sw.WriteLine(m_WeldSize_HWeb2EndPlate);
			sw.WriteLine((int)m_WeldType_HFlange2BeamFlange);
			sw.WriteLine(m_WeldSize_HFlange2BeamFlange);
			sw.WriteLine((int)m_WeldType_HFlange2EndPlate);
			sw.WriteLine(m_WeldSize_HFlange2EndPlate);
			sw.WriteLine((int)m_WeldType_HWeb2HFlange);
			sw.WriteLine(m_WeldSize_HWeb2HFlange);
		}
	}
}
