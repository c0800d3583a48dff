/*
 * Stores the AISC connection design settings: category and condition codes, yes/no switches kept
 * as 0/1 integers, and left and right lengths, each read or written one per line. ReadRecord
 * always takes the eleven fields of layout 1.0, then one more group for each later version the
 * file declares, up to 1.5. Fields from versions newer than the file keep their constructor
 * values. WriteRecord always emits the full 1.5 layout, so a record read from an older file is
 * saved in the current format.
 */
using System;
using System.IO;

namespace ObneLin.Records
{
    public class StruCntConnectionDataAISCRec : StruCntRecord
    {
        /// <summary>
        /// The integer codes are stored exactly as read from the file, with no range check here.
        /// </summary>
        int    m_SafetyFactorCategory;
        int    m_AtmosphericCondition;
        int    m_EdgeType;
        int    m_InternalForces;
        int    m_SeismicBehaviour;
        int    m_SeismicFrame;
        int    m_InelasticPanelZoneEffect;
        int    m_CalculateMpe;
        int    m_CalculateShearForce;
        int    m_CalculateV;
        int    m_FrameStabilityStatus;
        int    m_Class;
        double m_LLeft;
        double m_LRight;
        /// <summary>
        /// These flags, like the calculate flags above, are kept as 0/1 integers so they can be
        /// written and read back as plain integer lines.
        /// </summary>
        int    m_IsSlipCritical;
        int    m_ShearForceByLugs;
        int    m_TightContactSurfaces;
        int    m_WashersExist;
        int    m_IsFinishedToBear;
        double m_HCol;
        
        public StruCntConnectionDataAISCRec()
        {
            // Fields not listed here, such as CalculateV and the later flags, keep the int default
            // of 0, which the boolean properties report as false.
            Class = FrameStabilityStatus = InelasticPanelZoneEffect = SeismicFrame = SeismicBehaviour = InternalForces = EdgeType = AtmosphericCondition = SafetyFactorCategory = 0;
            CalculateMpe = CalculateShearForce = false;
            LLeft = LRight = 0.0;
            HCol = 0.0;
        }
        public int SafetyFactorCategory
        {
            get { return m_SafetyFactorCategory; }
            set { m_SafetyFactorCategory = value; }
        }
        public int AtmosphericCondition
        {
            get { return m_AtmosphericCondition; }
            set { m_AtmosphericCondition = value; }
        }
        public int EdgeType
        {
            get { return m_EdgeType; }
            set { m_EdgeType = value; }
        }
        public int InternalForces
        {
            get { return m_InternalForces; }
            set { m_InternalForces = value; }
        }
        public int SeismicBehaviour
        {
            get { return m_SeismicBehaviour; }
            set { m_SeismicBehaviour = value; }
        }
        public int SeismicFrame
        {
            get { return m_SeismicFrame; }
            set { m_SeismicFrame = value; }
        }
        public int InelasticPanelZoneEffect
        {
            get { return m_InelasticPanelZoneEffect; }
            set { m_InelasticPanelZoneEffect = value; }
        }
        public bool CalculateMpe
        {
            // Only exactly 1 counts as true. Any other integer from a file, for example 2, reads
            // as false but is written back unchanged.
            get { return m_CalculateMpe     == 1; }
            set { m_CalculateMpe = value    == true ? 1 : 0; }
        }
        public bool CalculateShearForce
        {
            get { return m_CalculateShearForce == 1; }
            set { m_CalculateShearForce = value == true ? 1 : 0; }
        }
        public bool CalculateV
        {
            get { return m_CalculateV == 1; }
            set { m_CalculateV = value == true ? 1 : 0; }
        }
        public int FrameStabilityStatus
        {
            get { return m_FrameStabilityStatus; }
            set { m_FrameStabilityStatus = value; }
        }
        public int Class
        {
            get { return m_Class; }
            set { m_Class = value; }
        }
        public double LLeft
        {
            get { return m_LLeft; }
            set { m_LLeft = value; }
        }
        public double LRight
        {
            get { return m_LRight; }
            set { m_LRight = value; }
        }
        public bool IsSlipCritical
        {
            get { return m_IsSlipCritical == 1; }
            set { m_IsSlipCritical = value == true ? 1 : 0; }
        }
        public bool ShearForceByLugs
        {
            get { return m_ShearForceByLugs == 1; }
            set { m_ShearForceByLugs = value == true ? 1 : 0; }
        }
        public bool TightContactSurfaces
        {
            get { return m_TightContactSurfaces == 1; }
            set { m_TightContactSurfaces = value == true ? 1 : 0; }
        }
        public bool WashersExist
        {
            get { return m_WashersExist == 1; }
            set { m_WashersExist = value == true ? 1 : 0; }
        }
        public bool IsFinishedToBear
        {
            get { return m_IsFinishedToBear == 1; }
            set { m_IsFinishedToBear = value == true ? 1 : 0; }
        }
        public double HCol
        {
            get { return m_HCol; }
            set { m_HCol = value; }
        }
        public override string KeyWord{get{return "CONNECTION_DATA_AISC";}}
        public override string Version{get{return "1.5";}}
        protected override void ReadRecord(StreamReader sr)
        {
            //read version 1.0
            SafetyFactorCategory    = StruCntReaderWriter.ReadLineInt(sr);
            AtmosphericCondition    = StruCntReaderWriter.ReadLineInt(sr);
            EdgeType                = StruCntReaderWriter.ReadLineInt(sr);
            InternalForces          = StruCntReaderWriter.ReadLineInt(sr);
            SeismicBehaviour        = StruCntReaderWriter.ReadLineInt(sr);
            SeismicFrame            = StruCntReaderWriter.ReadLineInt(sr);
            InelasticPanelZoneEffect= StruCntReaderWriter.ReadLineInt(sr);
            // Flags are read straight into the backing integers, so a value other than 0 or 1 is
            // kept as is instead of being folded to a bool.
            m_CalculateMpe = StruCntReaderWriter.ReadLineInt(sr);
            m_CalculateShearForce = StruCntReaderWriter.ReadLineInt(sr);
            FrameStabilityStatus    = StruCntReaderWriter.ReadLineInt(sr);
            Class                   = StruCntReaderWriter.ReadLineInt(sr);

            //read version 1.1
            if (ReadedVersion() > 1.0)
                m_CalculateV = StruCntReaderWriter.ReadLineInt(sr);

            //read version 1.2
            if (ReadedVersion() > 1.1)
            {
                // A file at version 1.1 stops before these lengths, which then stay 0.0. A 1.2
                // file reads both, since 1.2 > 1.1 passes this check but fails the 1.3 check
                // below.
                LLeft                   = StruCntReaderWriter.ReadLineDouble(sr);
                LRight                  = StruCntReaderWriter.ReadLineDouble(sr);
            }

            //read version 1.3
            if (ReadedVersion() > 1.2)
                m_IsSlipCritical        = StruCntReaderWriter.ReadLineInt(sr);

            //read version 1.4
            if (ReadedVersion() > 1.3)
            {
                // These three flags arrive together from version 1.4; for a 1.3 file they stay 0
                // and read as false.
                m_ShearForceByLugs      = StruCntReaderWriter.ReadLineInt(sr);
                m_TightContactSurfaces  = StruCntReaderWriter.ReadLineInt(sr);
                m_WashersExist          = StruCntReaderWriter.ReadLineInt(sr);
            }

            //read version 1.5
            if (ReadedVersion() > 1.4)
                m_IsFinishedToBear      = StruCntReaderWriter.ReadLineInt(sr);

            return;
        }
        protected override void WriteRecord(StreamWriter sw)
        {
            // The write order is the 1.0 fields followed by each version's additions in turn,
            // matching the reads exactly; reordering either side shifts every later value.
            sw.WriteLine(SafetyFactorCategory);
            sw.WriteLine(AtmosphericCondition);
            sw.WriteLine(EdgeType);
            sw.WriteLine(InternalForces);
            sw.WriteLine(SeismicBehaviour);
            sw.WriteLine(SeismicFrame);
            sw.WriteLine(InelasticPanelZoneEffect);
            sw.WriteLine(m_CalculateMpe);
            sw.WriteLine(m_CalculateShearForce);
            sw.WriteLine(FrameStabilityStatus);
            sw.WriteLine(Class);
            // CalculateV is written even though the constructor never sets it, so a new record
            // writes 0 here.
            sw.WriteLine(m_CalculateV);
            sw.WriteLine(LLeft);
            sw.WriteLine(LRight);
            sw.WriteLine(m_IsSlipCritical);
            sw.WriteLine(m_ShearForceByLugs);
            sw.WriteLine(m_TightContactSurfaces);
            sw.WriteLine(m_WashersExist);
            sw.WriteLine(m_IsFinishedToBear);

        }
    }
}
