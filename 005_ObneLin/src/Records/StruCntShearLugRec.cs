/*
 * Holds a shear lug: a presence flag kept as a 0/1 integer, a plate, a weld and a grout thickness.
 * ReadRecord and WriteRecord move them in one fixed order, with plate and weld reading and writing
 * their own lines in between, and there is no version branching.
 */
using System;
using System.IO;
using ObneLin.Entities;
namespace ObneLin.Records
{
    public class StruCntShearLugRec : StruCntRecord
    {       
        public StruCntShearLugRec()
        {
            m_Present = 0;
            // Plate and weld are created here because ReadRecord reads into these existing objects
            // instead of replacing them; setting either to null makes a later read or write throw.
            m_Weld = new StruCntWeld();
            m_Plate = new StruCntPlate();
            m_GroutThickness = 0;
        }
        
        //Properties
        public Boolean Present
        {
            // Only a stored 1 counts as present; other integers from a stream read as false.
            get { return (m_Present == 1); }
            set { m_Present = (value == true) ? 1 : 0; }
        }    
        public StruCntPlate Plate
        {
            get { return m_Plate; }
            set { m_Plate = value; }
        }       
        public StruCntWeld Weld
        {
            get { return m_Weld; }
            set { m_Weld = value; }
        }
        public double GroutThickness
        {
            get { return m_GroutThickness; }
            set { m_GroutThickness = value; }
        }
        //IStruCntRecord implementation
        public override string KeyWord
        {
            get { return "SHEAR_LUG"; }
        }
        public override string Version
        {
            get { return "2.0"; }
        }
        //IStruCntRecord Members
        protected override void ReadRecord(StreamReader sr)
        {
            m_Present = StruCntReaderWriter.ReadLineInt(sr);
            Plate.Read(sr);
            Weld.Read(sr);
            GroutThickness = StruCntReaderWriter.ReadLineDouble(sr);
        }
        protected override void WriteRecord(StreamWriter sw)
        {
            sw.WriteLine(m_Present);
            Plate.Write(sw);
            Weld.Write(sw);
            sw.WriteLine(GroutThickness);
        }

        //Internal members
        private int m_Present;
        private StruCntPlate m_Plate;
        private StruCntWeld m_Weld;
        private double m_GroutThickness;
    }
}
