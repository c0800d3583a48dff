// Stand-in for the outside control library RecognizeCtrls: the recognition engine and the PDF
// export. Neither the stamp recogniser nor a renderer is available: recognition finds no stamps,
// and the PDF export writes one blank page of the document's paper size.
using System.IO;
using System.Text;
using System.Windows.Forms;
using RecognizeLib;

namespace RecognizeCtrls
{
    public static class RecognizeCommon
    {
        /// <summary>Recognises the stamps of a drawing into the tree; the stand-in finds none.</summary>
        public static void Recognize(string _fileName, TreeView _treeView, string _stampsPath)
        {
            if (!File.Exists(_fileName)) throw new FileNotFoundException("Файл не найден", _fileName);
        }
    }

    public static class ExportCustomSizePDF
    {
        /// <summary>Writes the area at the scale (drawing units per mm) as one PDF page; true on error.</summary>
        public static bool Export(string _fileName, long _layoutId, AreaInfo _area, double _scale, string _pdfFile, bool _color)
        {
            if (!ReaderFileFormat.isFormatDWG(_fileName) || _area == null || _scale <= 0) return true;
            // 1 mm = 72 / 25.4 points.
            double w = _area.width() / _scale * 72 / 25.4, h = _area.height() / _scale * 72 / 25.4;
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                string.Format(System.Globalization.CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0:0.##} {1:0.##}] >>", w, h),
            };
            try
            {
                StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
                int[] offsets = new int[objects.Length];
                for (int i = 0; i < objects.Length; i++)
                {
                    offsets[i] = pdf.Length;
                    pdf.AppendFormat("{0} 0 obj\n{1}\nendobj\n", i + 1, objects[i]);
                }
                int xref = pdf.Length;
                pdf.AppendFormat("xref\n0 {0}\n0000000000 65535 f \n", objects.Length + 1);
                foreach (int o in offsets) pdf.AppendFormat("{0:D10} 00000 n \n", o);
                pdf.AppendFormat("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", objects.Length + 1, xref);
                File.WriteAllText(_pdfFile, pdf.ToString(), Encoding.ASCII);
                return false;
            }
            catch (IOException)
            {
                return true;
            }
        }
    }
}
