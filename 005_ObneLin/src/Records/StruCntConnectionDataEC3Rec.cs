/*
 * Holds the EC3 connection settings: bolt layout codes, yes/no switches kept as 0/1 integers, two
 * dimensions, end bolt layouts, weld design codes and shear bolt counts for each side. Each value
 * is read or written on its own line. Reading takes the first ten values for every file version,
 * then adds the groups for 2.1 through 2.4. WriteRecord always emits all eighteen values in the
 * 2.4 order, so an older record is saved in the newest format.
 */
using System;
using System.IO;

namespace ObneLin.Records
{
    public class StruCntConnectionDataEC3Rec : StruCntRecord
    {
        int    m_WebBoltsLayout;
        int    m_FlangeBoltsLayout;
        int    m_WebLongJoints;
        int    m_FlangeLongJoints;
        int    m_HasUpperColumn;
        int    m_Braced;
        int    m_PlasticHinge;
        double m_Hi;
        int    m_HookShearBolt;
        double m_Bw;
        int m_EndBoltsLayoutLeft;
        int m_EndBoltsLayoutRight;
        int m_WeldFlangeCompressionDesignLeft;
        int m_WeldFlangeCompressionDesignRight;
        int m_NBoltsShearPosLeft;
        int m_NBoltsShearNegLeft;
        int m_NBoltsShearPosRight;
        int m_NBoltsShearNegRight;

        public StruCntConnectionDataEC3Rec()
        {
            // Sets every layout code, switch and dimension to zero. The four shear bolt counts are
            // left at the int default, also 0, so a new record writes eighteen zeros.
            m_FlangeBoltsLayout = m_WebBoltsLayout = 0;
            m_FlangeLongJoints = m_WebLongJoints = 0;
            m_HasUpperColumn = 0;
            m_Braced = 0;
            m_PlasticHinge = 0;
            m_Hi = 0.0;
            m_HookShearBolt = 0;
            m_Bw = 0.0;
            m_EndBoltsLayoutRight = m_EndBoltsLayoutLeft = 0;
            m_WeldFlangeCompressionDesignRight = m_WeldFlangeCompressionDesignLeft = 0;
        }
        public int WebBoltsLayout
        {
            get { return m_WebBoltsLayout; }
            set { m_WebBoltsLayout = value; }
        }
        public int FlangeBoltsLayout
        {
            get { return m_FlangeBoltsLayout; }
            set { m_FlangeBoltsLayout = value; }
        }
        public bool WebLongJoints
        {
            // Only a stored 1 reads as true. Because ReadRecord fills the backing field directly,
            // another integer from a file reads as false but is written back unchanged.
            get { return m_WebLongJoints == 1; }
            set { m_WebLongJoints = value == true ? 1 : 0; }
        }
        public bool FlangeLongJoints
        {
            get { return m_FlangeLongJoints == 1; }
            set { m_FlangeLongJoints = value == true ? 1 : 0; }
        }
        public bool HasUpperColumn
        {
            get { return m_HasUpperColumn == 1; }
            set { m_HasUpperColumn = value == true ? 1 : 0; }
        }
        public bool Braced
        {
            get { return m_Braced == 1; }
            set { m_Braced = value == true ? 1 : 0; }
        }
        public bool PlasticHinge
        {
            get { return m_PlasticHinge == 1; }
            set { m_PlasticHinge = value == true ? 1 : 0; }
        }
        public double Hi
        {
            get { return m_Hi; }
            set { m_Hi = value; }
        }
        public int HookShearBolt
        {
            get { return m_HookShearBolt; }
            set { m_HookShearBolt = value; }
        }
        public double Bw
        {
            get { return m_Bw; }
            set { m_Bw = value; }
        }
        public int EndBoltsLayoutLeft
        {
            get { return m_EndBoltsLayoutLeft; }
            set { m_EndBoltsLayoutLeft = value; }
        }
        public int EndBoltsLayoutRight
        {
            get { return m_EndBoltsLayoutRight; }
            set { m_EndBoltsLayoutRight = value; }
        }
        public int WeldFlangeCompressionDesignLeft
        {
            get { return m_WeldFlangeCompressionDesignLeft; }
            set { m_WeldFlangeCompressionDesignLeft = value; }
        }
        public int WeldFlangeCompressionDesignRight
        {
            get { return m_WeldFlangeCompressionDesignRight; }
            set { m_WeldFlangeCompressionDesignRight = value; }
        }
        public int NBoltsShearPosLeft
        {
            get { return m_NBoltsShearPosLeft; }
            set { m_NBoltsShearPosLeft = value; }
        }
        public int NBoltsShearNegLeft
        {
            get { return m_NBoltsShearNegLeft; }
            set { m_NBoltsShearNegLeft = value; }
        }
        public int NBoltsShearPosRight
        {
            get { return m_NBoltsShearPosRight; }
            set { m_NBoltsShearPosRight = value; }
        }
        public int NBoltsShearNegRight
        {
            get { return m_NBoltsShearNegRight; }
            set { m_NBoltsShearNegRight = value; }
        }

        
        public override string KeyWord{get{return "CONNECTION_DATA_EC3";}}
        public override string Version{get{return "2.4";}}
        protected override void ReadRecord(StreamReader sr)
        {
            //Read version 1.0
            m_WebBoltsLayout    = StruCntReaderWriter.ReadLineInt(sr);
            // This line and the others up to Bw are read with no version check, so every file,
            // whatever version it declares, must start the record with these ten values.
            m_FlangeBoltsLayout= StruCntReaderWriter.ReadLineInt(sr);
            m_WebLongJoints     = StruCntReaderWriter.ReadLineInt(sr);
            m_FlangeLongJoints = StruCntReaderWriter.ReadLineInt(sr);
            m_HasUpperColumn    = StruCntReaderWriter.ReadLineInt(sr);
            m_Braced            = StruCntReaderWriter.ReadLineInt(sr);
            m_PlasticHinge      = StruCntReaderWriter.ReadLineInt(sr);

            //Read version 1.1
            m_Hi                = StruCntReaderWriter.ReadLineDouble(sr);
            m_HookShearBolt     = StruCntReaderWriter.ReadLineInt(sr);

            //Read version 1.2
            m_Bw                = StruCntReaderWriter.ReadLineDouble(sr);

            //Read version 2.1 (substituted by end_bolts_layout_left/right in 2.4)
            if (ReadedVersion() > 2.0) m_EndBoltsLayoutLeft = m_EndBoltsLayoutRight = StruCntReaderWriter.ReadLineInt(sr);
            // Versions 2.1 to 2.3 hold one end bolt layout, which the line above copies to both
            // sides; from 2.4 a second value follows for the right side. For example, a 2.4 record
            // holding 3 then 5 gives left 3 and right 5, and a 2.2 record holding 3 gives 3 on
            // both sides. A 2.0 file leaves both at 0.
            if (ReadedVersion() > 2.3) m_EndBoltsLayoutRight = StruCntReaderWriter.ReadLineInt(sr);

            //Read version 2.2
            if (ReadedVersion() > 2.1)
            {
                // The two weld design codes, left then right, are present from 2.2; earlier files
                // keep 0.
                m_WeldFlangeCompressionDesignLeft = StruCntReaderWriter.ReadLineInt(sr);
                m_WeldFlangeCompressionDesignRight = StruCntReaderWriter.ReadLineInt(sr);
            }
            
            //Read version 2.3
            if (ReadedVersion() > 2.2)
            {
                // The positive and negative shear bolt counts for the left side come before those
                // for the right, matching the write order.
                m_NBoltsShearPosLeft = StruCntReaderWriter.ReadLineInt(sr);
                m_NBoltsShearNegLeft = StruCntReaderWriter.ReadLineInt(sr);
                m_NBoltsShearPosRight = StruCntReaderWriter.ReadLineInt(sr);
                m_NBoltsShearNegRight = StruCntReaderWriter.ReadLineInt(sr);
            }
        }
        protected override void WriteRecord(StreamWriter sw)
        {
            // Writes every field in the 2.4 read order, with the two end layouts as separate
            // lines, as a 2.4 read expects.
            sw.WriteLine(m_WebBoltsLayout);
            sw.WriteLine(m_FlangeBoltsLayout);
            sw.WriteLine(m_WebLongJoints);
            sw.WriteLine(m_FlangeLongJoints);
            sw.WriteLine(m_HasUpperColumn);
            sw.WriteLine(m_Braced);
            sw.WriteLine(m_PlasticHinge);
            sw.WriteLine(m_Hi);
            sw.WriteLine(m_HookShearBolt);
            sw.WriteLine(m_Bw);
            sw.WriteLine(m_EndBoltsLayoutLeft);
            sw.WriteLine(m_EndBoltsLayoutRight);
            sw.WriteLine(m_WeldFlangeCompressionDesignLeft);
            sw.WriteLine(m_WeldFlangeCompressionDesignRight);
            sw.WriteLine(m_NBoltsShearPosLeft);
            sw.WriteLine(m_NBoltsShearNegLeft);
            sw.WriteLine(m_NBoltsShearPosRight);
            sw.WriteLine(m_NBoltsShearNegRight);
        }
    }
}
