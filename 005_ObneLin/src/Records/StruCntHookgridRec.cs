/*
 * Holds a hook grid's layout, bolt type and bolt entity, embedded length, projection, row and
 * column counts with their spacings, offsets, and hook and washer sizes, and stores part of this
 * as text lines. ReadRecord checks the stored version twice: the layout pair at the start and the
 * washer pair at the end exist only above 2.0. WriteRecord always writes both pairs, so saving
 * upgrades an older record to the Version 2.1 layout.
 */
using System.IO;

namespace ObneLin.Records
{
	public class StruCntHookgridRec : StruCntRecord
	{
		private int m_LayoutType;

		private int m_Layout;

		private int m_BoltType;

		/// <summary>
		/// Created by the constructor. It reads and writes its own lines between the bolt type and
		/// the embedded length.
		/// </summary>
		private ObneLin.Entities.StruCntBolt m_Bolt;

		private double m_EmbeddedLength;

		private double m_Projection;

		private int m_Rows;

		private int m_Columns;

		private double m_DistRows;

		private double m_DistColumns;

		private double m_Dy;

		private double m_Dx;

		private int m_HookType;

		private double m_HookH;

		private double m_HookD;

		private double m_Hookl2;

		private double m_Washerl;

		private double m_Washerr;

		private double m_Washert;

		public int LayoutType
		{
			get
			{
				return m_LayoutType;
			}
			set
			{
				m_LayoutType = value;
			}
		}

		public int Layout
		{
			get
			{
				return m_Layout;
			}
			set
			{
				m_Layout = value;
			}
		}

		public int BoltType
		{
			get
			{
				return m_BoltType;
			}
			set
			{
				m_BoltType = value;
			}
		}

		public ObneLin.Entities.StruCntBolt Bolt
		{
			get
			{
				return m_Bolt;
			}
			set
			{
				m_Bolt = value;
			}
		}

		public double EmbeddedLength
		{
			get
			{
				return m_EmbeddedLength;
			}
			set
			{
				m_EmbeddedLength = value;
			}
		}

		public double Projection
		{
			get
			{
				return m_Projection;
			}
			set
			{
				m_Projection = value;
			}
		}

		public int Rows
		{
			get
			{
				return m_Rows;
			}
			set
			{
				m_Rows = value;
			}
		}

		public int Columns
		{
			get
			{
				return m_Columns;
			}
			set
			{
				m_Columns = value;
			}
		}

		public double DistRows
		{
			get
			{
				return m_DistRows;
			}
			set
			{
				m_DistRows = value;
			}
		}

		public double DistColumns
		{
			get
			{
				return m_DistColumns;
			}
			set
			{
				m_DistColumns = value;
			}
		}

		public double Dy
		{
			get
			{
				return m_Dy;
			}
			set
			{
				m_Dy = value;
			}
		}

		public double Dx
		{
			get
			{
				return m_Dx;
			}
			set
			{
				m_Dx = value;
			}
		}

		public int HookType
		{
			get
			{
				return m_HookType;
			}
			set
			{
				m_HookType = value;
			}
		}

		public double HookH
		{
			get
			{
				return m_HookH;
			}
			set
			{
				m_HookH = value;
			}
		}

		public double HookD
		{
			get
			{
				return m_HookD;
			}
			set
			{
				m_HookD = value;
			}
		}

		public double Hookl2
		{
			get
			{
				return m_Hookl2;
			}
			set
			{
				m_Hookl2 = value;
			}
		}

		public double Washerl
		{
			get
			{
				return m_Washerl;
			}
			set
			{
				m_Washerl = value;
			}
		}

		public double Washerr
		{
			get
			{
				return m_Washerr;
			}
			set
			{
				m_Washerr = value;
			}
		}

		public double Washert
		{
			get
			{
				return m_Washert;
			}
			set
			{
				m_Washert = value;
			}
		}

		public override string KeyWord
		{
			get
			{
				return "HOOKGRID";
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
		/// Everything starts at zero, with a new bolt entity, so the fields missing from older
		/// records read as zero.
		/// </summary>
		public StruCntHookgridRec()
		{
			m_Layout = 0;
			m_LayoutType = 0;
			m_Bolt = new ObneLin.Entities.StruCntBolt();
			m_BoltType = 0;
			m_Projection = 0.0;
			m_EmbeddedLength = 0.0;
			m_Columns = 0;
			m_Rows = 0;
			m_DistColumns = 0.0;
			m_DistRows = 0.0;
			m_Dy = 0.0;
			m_Dx = 0.0;
			m_HookType = 0;
			m_Hookl2 = 0.0;
			m_HookH = 0.0;
			m_HookD = 0.0;
			m_Washert = 0.0;
			m_Washerr = 0.0;
			m_Washerl = 0.0;
		}

		protected override void ReadRecord(StreamReader sr)
		{
			// Records at 2.0 or lower start directly with the bolt type. For them, LayoutType and
			// Layout keep their current values.
			if (ReadedVersion() > 2.0)
			{
				m_LayoutType = StruCntReaderWriter.ReadLineInt(sr);
				m_Layout = StruCntReaderWriter.ReadLineInt(sr);
			}
			// From here on, the layout is the same for old and new records until the offsets.
			m_BoltType = StruCntReaderWriter.ReadLineInt(sr);
			m_Bolt.Read(sr);
			m_EmbeddedLength = StruCntReaderWriter.ReadLineDouble(sr);
			m_Projection = StruCntReaderWriter.ReadLineDouble(sr);
			m_Rows = StruCntReaderWriter.ReadLineInt(sr);
			m_Columns = StruCntReaderWriter.ReadLineInt(sr);
			m_DistRows = StruCntReaderWriter.ReadLineDouble(sr);
			m_DistColumns = StruCntReaderWriter.ReadLineDouble(sr);
			m_Dy = StruCntReaderWriter.ReadLineDouble(sr);
			m_Dx = StruCntReaderWriter.ReadLineDouble(sr);
			// Washer radius and thickness follow Dx only in records above 2.0.
			if (ReadedVersion() > 2.0)
			{
				m_Washerr = StruCntReaderWriter.ReadLineDouble(sr);
				m_Washert = StruCntReaderWriter.ReadLineDouble(sr);
			}
		}

		/// <summary>
		/// Writes in the same order as the newer branch of ReadRecord, including the layout and
		/// washer pairs.
		/// </summary>
		protected override void WriteRecord(StreamWriter sw)
		{
			sw.WriteLine(m_LayoutType);
			sw.WriteLine(m_Layout);
			sw.WriteLine(m_BoltType);
			m_Bolt.Write(sw);
			sw.WriteLine(m_EmbeddedLength);
			sw.WriteLine(m_Projection);
			sw.WriteLine(m_Rows);
			sw.WriteLine(m_Columns);
			sw.WriteLine(m_DistRows);
			sw.WriteLine(m_DistColumns);
			sw.WriteLine(m_Dy);
			sw.WriteLine(m_Dx);
			sw.WriteLine(m_Washerr);
			sw.WriteLine(m_Washert);
		}
	}
}
