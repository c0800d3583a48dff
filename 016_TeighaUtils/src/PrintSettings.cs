/*
 * Stores the chosen printer name, colour flag and print-to-file flag, and writes or reads them as
 * an XML file through XmlSerializer. SaveXML and LoadXML work independently, and LoadXML is static
 * and builds a new instance from the file.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;

namespace TeighaUtils
{
    // Структура, задающая текущие настройки печати
    // Структура сериализуется в XML-формат под именем PrintSettings
    public class PrintSettings
    {
        /// <summary>
        /// XmlSerializer writes and reads these public fields, and these initial values remain
        /// whenever an element is missing from the file.
        /// </summary>
        public string currentPrinter = String.Empty;
        public bool printColor = true;
        public bool printToFile = false;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the object inside LoadXML.
        /// </summary>
        public PrintSettings()
        {

        }

        /// <summary>
        /// Creates the target directory when it is missing, then overwrites the file instead of
        /// appending. Any failure is shown in a message box and returned as false, and it is not
        /// rethrown.
        /// </summary>
        public bool SaveXML(string filePath)
        {
            try
            {
                string dirName = System.IO.Path.GetDirectoryName(filePath);
                if (!System.IO.Directory.Exists(dirName))
                {
                    System.IO.Directory.CreateDirectory(dirName);
                }

                // Преобразовать текущий объект в XML
                XmlSerializer s = new XmlSerializer(typeof(PrintSettings));

                // Записать настройки в файл конфигурации
                TextWriter w = new StreamWriter(filePath, false);
                s.Serialize(w, this);
                w.Close();

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Ошибка при сохранении конфигурации");
            }

            return false;
        }

        // Прочитать настройки из XML-файла
        public static PrintSettings LoadXML(string filePath)
        {
            // Stays null when the file is missing or deserialization throws, so callers must
            // handle null and fall back to their own defaults.
            PrintSettings retSettings = null;
            if (System.IO.File.Exists(filePath))
            {
                try
                {
                    XmlSerializer s = new XmlSerializer(typeof(PrintSettings));

                    // Прочитать настройки из файла конфигурации
                    using (TextReader r = new StreamReader(filePath))
                    {
                        retSettings = s.Deserialize(r) as PrintSettings;
                    }
                }
                catch (Exception)
                {
                }
            }

            return retSettings;
        }
    }
    
}
