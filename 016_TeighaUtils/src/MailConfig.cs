/*
 * Holds SMTP settings in public fields that XmlSerializer turns into XML, which is kept
 * AES-encrypted in a file. Load() finds that file's folder by reading server_path from
 * updstart.bat next to the running assembly, reads the file's bytes, hands them to AesCryptography
 * and deserializes the result. Save(path) runs the same path in reverse: serialize, encrypt,
 * overwrite. The loaders return null on any failure, Save() returns null, and Save(path) is the
 * only method that reports an error, in a message box.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace TeighaUtils
{
    /// <summary>
    /// Конфигурация почтовика
    /// </summary>
    public class MailConfig
    {
        public const string c_NameMailConfigFile = "SettingsMail.xml";
        /// <summary>
        /// These fields are public so that XmlSerializer reads and writes them; Pass is therefore
        /// stored in the file together with the other values.
        /// </summary>
        public string Server = string.Empty;
        public string From = string.Empty;
        public string Pass = string.Empty;
        public string To = string.Empty;
        public string Caption = string.Empty;

        /// <summary>
        /// Путь к серверу
        /// </summary>
        /// <returns></returns>
        public static string GetServerPath()
        {
            string updScript = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "updstart.bat");
            if (File.Exists(updScript))
            {
                string script = File.ReadAllText(updScript);
                // Matches a line like "set server_path=D:\cfg" followed by CR or LF,
                // case-insensitively; a final line with no line break after it does not match.
                String pattern = @"set[\s\t]+server_path[\s\t]*=.+[\r\n]";
                // Match the regular expression pattern against a text string.
                foreach (Match item in Regex.Matches(script, pattern, RegexOptions.IgnoreCase))
                {
                    // Only the first match is used. For "set server_path=D:\cfg\r\n" the text
                    // after the first '=' is "D:\cfg\r\n", and Trim turns it into "D:\cfg".
                    return item.Value.Substring(item.Value.IndexOf("=") + 1).Trim();
                }
            }
            // Returned when the script is missing or has no matching line; Load() then asks for
            // "\SettingsMail.xml".
            return string.Empty;
        }

        /// <summary>
        /// Загрузить конфигруацию
        /// </summary>
        /// <returns></returns>
        public static MailConfig Load()
        {
            // Joins with a backslash, so a server_path of D:\cfg gives D:\cfg\SettingsMail.xml.
            return Load(GetServerPath() + "\\" + c_NameMailConfigFile);
        }

        /// <summary>
        /// Загрузить конфигруацию
        /// </summary>
        /// <returns></returns>
        public static MailConfig Load(byte[] value)
        {
            MailConfig cfg = null;
            // Null or empty input returns null without any parsing.
            if (value != null && value.Length > 0)
            {
                try
                {
                    XmlSerializer reader = new XmlSerializer(typeof(MailConfig));
                    MemoryStream fileStream = new MemoryStream(value);
                    // DTDs are rejected and no external resources are resolved while the XML is
                    // read.
                    XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (XmlReader xmlReader = XmlReader.Create(fileStream, settings))
                        cfg = reader.Deserialize(xmlReader) as MailConfig;
                    fileStream.Close();
                }
                catch (System.Exception)
                {
                }
            }
            return cfg;
        }

        /// <summary>
        /// Загрузить конфигруацию из файла
        /// </summary>
        /// <param name="cfgPath">путь к файлу</param>
        /// <returns></returns>
        public static MailConfig Load(string cfgPath)
        {
            MailConfig cfg = null;
            try
            {
                using (FileStream fs = File.OpenRead(cfgPath))
                {
                    byte[] buf = new byte[fs.Length];
                    // The whole file is read in one call; if Read returns fewer bytes than the
                    // file length, cfg stays null. The int cast limits the size that can be read.
                    if (fs.Read(buf, 0, (int)fs.Length) == fs.Length)
                        cfg = Load(AesCryptography.DecryptStringFromBytes_Aes(buf));
                }
            }
            catch (System.Exception)
            {
            }
            return cfg;
        }

        /// <summary>
        /// Сохранить настройки
        /// </summary>
        public void Save(string _nameMailConfigFile)
        {
            try
            {
                byte[] buf = AesCryptography.EncryptStringToBytes_Aes(Save());
                // OpenWrite does not truncate an existing file, so SetLength below is needed to
                // cut off leftover bytes from a longer earlier version.
                using (FileStream fs = File.OpenWrite(_nameMailConfigFile))
                {
                    fs.Write(buf, 0, buf.Length);
                    fs.SetLength(buf.Length);
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Сохранить настройки
        /// </summary>
        /// <returns></returns>
        public byte[] Save()
        {
            // Stays null if serialization throws.
            byte[] cfg = null;
            try
            {
                MemoryStream fileStream = new MemoryStream();
                XmlSerializer serialize = new XmlSerializer(typeof(MailConfig));
                serialize.Serialize(fileStream, this);
                cfg = fileStream.ToArray();
                fileStream.Close();
            }
            catch (System.Exception)
            {
            }
            return cfg;
        }
    }
}
