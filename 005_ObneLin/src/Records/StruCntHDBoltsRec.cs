/*
 * Holds anchor bolt data as an HDBoltsLine together with a tube diameter, a hook value and a
 * washer grade, and moves them through the base record's read and write hooks. The bolt line
 * travels as a single text line via ImportLine and ExportLine. Later versions appended fields, so
 * ReadRecord reads them only when the stream's version is high enough, while WriteRecord always
 * writes the full 2.2 layout.
 */
using System;
using System.IO;
using ObneLin.Entities;
using HDBoltsManager;
namespace ObneLin.Records
{
    public class StruCntHDBoltsRec : StruCntRecord
    {
        public StruCntHDBoltsRec()
        {
            m_hdboltdata = HDBoltsLine.CreateNullLine();
            m_WasherGrade = "null";
            m_TubeDiam = 0;
            m_HookR = 0;
        }
        //Properties
        public HDBoltsLine HDBoltdata
        {
            get { return m_hdboltdata; }
            set { m_hdboltdata = value; }
        }
        public string WasherGrade
        {
            get { return m_WasherGrade; }
            set { m_WasherGrade = value; }
        }
        public double TubeDiameter
        {
            get { return m_TubeDiam; }
            set { m_TubeDiam = value; }
        }
        public double HookR
        {
            get { return m_HookR; }
            set { m_HookR = value; }
        }
        //IStruCntRecord implementation.
        public override string KeyWord
        {
            get { return "HDBOLTSDATA"; }
        }
        public override string Version
        {
            get { return "2.2"; }
        }
        protected override void ReadRecord(StreamReader sr)
        {
            m_hdboltdata = HDBoltsLine.ImportLine(sr.ReadLine());
            TubeDiameter = StruCntReaderWriter.ReadLineDouble(sr);
            // Version 2.0 streams stop after the tube diameter and 2.1 streams stop after the hook
            // value; skipped fields keep their current values.
            if (ReadedVersion() > 2.0)
                HookR = StruCntReaderWriter.ReadLineDouble(sr);
            if (ReadedVersion() > 2.1)
                WasherGrade = sr.ReadLine();                

        }
        protected override void WriteRecord(StreamWriter sw)
        {
            sw.WriteLine(m_hdboltdata.ExportLine());
            sw.WriteLine(TubeDiameter);
            sw.WriteLine(HookR);
            sw.WriteLine(WasherGrade);
        }

        //Internal members
        private HDBoltsLine	m_hdboltdata;
        private string m_WasherGrade;
        private double m_TubeDiam;
        private double m_HookR;
    }
}
