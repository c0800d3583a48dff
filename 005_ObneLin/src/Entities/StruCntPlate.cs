/*
 * Stores a plate as four lines in a fixed order: the grade, then height, width and thickness as
 * numbers. Read consumes exactly the lines that Write emits, so both must change together.
 */
using System.IO;

namespace ObneLin.Entities
{
    /// <summary>
    /// A plate inside a record: grade, height, width and thickness, one line each.
    /// </summary>
    public class StruCntPlate : IStruCntSerializable
    {
        private string m_Grade = "null";
        private double m_Height;
        private double m_Width;
        private double m_Thickness;

        public string Grade { get { return m_Grade; } set { m_Grade = value; } }
        public double Height { get { return m_Height; } set { m_Height = value; } }
        public double Width { get { return m_Width; } set { m_Width = value; } }
        public double Thickness { get { return m_Thickness; } set { m_Thickness = value; } }

        public void Read(StreamReader sr)
        {
            // The grade is upper-cased on read, so "s355" and "S355" load as the same value.
            m_Grade = sr.ReadLine().ToUpper();
            // Each dimension takes one line, and the height, width, thickness order must match
            // Write.
            m_Height = StruCntReaderWriter.ReadLineDouble(sr);
            m_Width = StruCntReaderWriter.ReadLineDouble(sr);
            m_Thickness = StruCntReaderWriter.ReadLineDouble(sr);
        }

        /// <summary>
        /// Writes the four lines in the order that Read expects, with doubles in the writer's
        /// default number format.
        /// </summary>
        public void Write(StreamWriter sw)
        {
            sw.WriteLine(m_Grade);
            sw.WriteLine(m_Height);
            sw.WriteLine(m_Width);
            sw.WriteLine(m_Thickness);
        }
    }
}
