/*
 * Holds one base stiffener's presence flag, category, plate dimensions, grade and weld data, and
 * stores it as text with one value per line. ReadRecord and WriteRecord walk the fields in the
 * same order, so that order is the record layout and must change in both places together. The
 * category picks the keyword, and reading replaces the category given to the constructor with the
 * value from the stream.
 */
using System.IO;

namespace ObneLin.Records
{
	public class StruCntBaseStiffenerRec : StruCntRecord
	{
		/// <summary>
		/// Kept as an int so it is written as 0 or 1. Present is true only for exactly 1, so any
		/// other number read from a file comes back as false.
		/// </summary>
		private int m_Present;

		private STIFFENER_BASE_CATEGORY m_Category;

		private double m_Hst;

		private double m_Lst;

		private double m_Tst;

		private string m_Grade;

		private string m_wSpec;

		private int m_wType;

		private double m_wLegSize;

		private double m_wLength;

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

		public STIFFENER_BASE_CATEGORY Category
		{
			get
			{
				return m_Category;
			}
		}

		public double Height
		{
			get
			{
				return m_Hst;
			}
			set
			{
				m_Hst = value;
			}
		}

		public double Length
		{
			get
			{
				return m_Lst;
			}
			set
			{
				m_Lst = value;
			}
		}

		public double Thickness
		{
			get
			{
				return m_Tst;
			}
			set
			{
				m_Tst = value;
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

		public string WeldSpec
		{
			get
			{
				return m_wSpec;
			}
			set
			{
				m_wSpec = value;
			}
		}

		public int WeldType
		{
			get
			{
				return m_wType;
			}
			set
			{
				m_wType = value;
			}
		}

		public double WeldLegSize
		{
			get
			{
				return m_wLegSize;
			}
			set
			{
				m_wLegSize = value;
			}
		}

		public double WeldLength
		{
			get
			{
				return m_wLength;
			}
			set
			{
				m_wLength = value;
			}
		}

		public override string KeyWord
		{
			get
			{
				// Web, Flange and Transverse each map to their own keyword. Undefined, and any int
				// outside the enum that was cast in during reading, falls through to
				// BASESTIFFENER_UNDEFINED.
				switch (m_Category)
				{
				case STIFFENER_BASE_CATEGORY.Undefined:
					break;
				case STIFFENER_BASE_CATEGORY.Web:
					return "BASESTIFFENER_WEB";
				case STIFFENER_BASE_CATEGORY.Flange:
					return "BASESTIFFENER_FLANGE";
				case STIFFENER_BASE_CATEGORY.Transverse:
					return "BASESTIFFENER_TRANSVERSE";
				}
				return "BASESTIFFENER_UNDEFINED";
			}
		}

		public override string Version
		{
			get
			{
				return "2.0";
			}
		}

		/// <summary>
		/// Delegates with Undefined, so KeyWord returns BASESTIFFENER_UNDEFINED until ReadRecord
		/// loads a category.
		/// </summary>
		public StruCntBaseStiffenerRec()
			: this(STIFFENER_BASE_CATEGORY.Undefined)
		{
		}

		/// <summary>
		/// Grade and weld spec start as the literal text "null", dimensions start at zero and the
		/// weld type starts at 1.
		/// </summary>
		public StruCntBaseStiffenerRec(STIFFENER_BASE_CATEGORY category)
		{
			m_Present = 0;
			m_Category = category;
			m_Grade = "null";
			m_Tst = 0.0;
			m_Lst = 0.0;
			m_Hst = 0.0;
			m_wSpec = "null";
			m_wLegSize = 0.0;
			m_wLength = 0.0;
			m_wType = 1;
		}

		/// <summary>
		/// Reads fields in the order WriteRecord writes them. Grade is upper-cased, but the weld
		/// spec is kept exactly as read.
		/// </summary>
		protected override void ReadRecord(StreamReader sr)
		{
			m_Present = StruCntReaderWriter.ReadLineInt(sr);
			m_Category = (STIFFENER_BASE_CATEGORY)StruCntReaderWriter.ReadLineInt(sr);
			m_Grade = sr.ReadLine();
			m_Grade = m_Grade.ToUpper();
			m_Hst = StruCntReaderWriter.ReadLineDouble(sr);
			m_Lst = StruCntReaderWriter.ReadLineDouble(sr);
			m_Tst = StruCntReaderWriter.ReadLineDouble(sr);
			m_wSpec = sr.ReadLine();
			m_wType = StruCntReaderWriter.ReadLineInt(sr);
			m_wLegSize = StruCntReaderWriter.ReadLineDouble(sr);
			m_wLength = StruCntReaderWriter.ReadLineDouble(sr);
		}

		/// <summary>
		/// Writes the category as its int value so ReadRecord can cast it back.
		/// </summary>
		protected override void WriteRecord(StreamWriter sw)
		{
			sw.WriteLine(m_Present);
			sw.WriteLine((int)m_Category);
			sw.WriteLine(m_Grade);
			sw.WriteLine(m_Hst);
			sw.WriteLine(m_Lst);
			sw.WriteLine(m_Tst);
			sw.WriteLine(m_wSpec);
			sw.WriteLine(m_wType);
			sw.WriteLine(m_wLegSize);
			sw.WriteLine(m_wLength);
		}
	}
}
