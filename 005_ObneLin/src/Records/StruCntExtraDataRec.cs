/*
 * Keeps a table from keyword to number for values that have no fixed field. It is saved as a count
 * line followed by a keyword line and a value line for each entry.
 */
using System;
using System.IO;
using System.Collections;

namespace ObneLin.Records
{
    public class StruCntExtraDataRec : StruCntRecord
    {
        Hashtable m_extraValues;

        public StruCntExtraDataRec()
        {
            m_extraValues = new Hashtable();
        }

        public bool Exists(string keyword)
        {
            return m_extraValues.ContainsKey(keyword);
        }
        public double GetValue(string keyword)
        {
            // A missing keyword yields 0.0, the same as a stored zero; Exists tells the two apart.
            if (!m_extraValues.ContainsKey(keyword))
                return 0.0;
            return (double)m_extraValues[keyword];
           
        }
        public void AddExtraValue(string key, double value)
        {
            // Assigning through the indexer replaces the value of a key that is already present
            // instead of throwing.
            m_extraValues[key] = value;
        }
        
        public override string KeyWord { get { return "EXTRA_DATA"; } }
        public override string Version { get { return "1.5"; } }
        protected override void ReadRecord(StreamReader sr)
        {
            // Clearing first means a re-read replaces the table rather than merging into it. A
            // keyword repeated in the file keeps its last value.
            m_extraValues.Clear();
            //Read version 1.0
            int count = StruCntReaderWriter.ReadLineInt(sr);
            if (count == 0)
                return;
            string keyword = "-";
            double value = 0.0;
            for(int i = 0; i < count; i++)
            {
                keyword = sr.ReadLine();
                value   = StruCntReaderWriter.ReadLineDouble(sr); 
                m_extraValues[keyword] = value;
            }
        }
        protected override void WriteRecord(StreamWriter sw)
        {
            int count = m_extraValues.Count;
            sw.WriteLine(count);
            if (count == 0)
                return;
            double value = 0.0;
            // Entries come out in the Hashtable's own order, not in the order they were added or
            // read.
            foreach (string keyword in m_extraValues.Keys)
            {
                value = (double)m_extraValues[keyword];
                sw.WriteLine(keyword);
                sw.WriteLine(value);
            }
        }
    }
}
