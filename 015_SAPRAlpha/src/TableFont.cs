/*
 * Resolves a font name to a full file path by searching a list of folders with a list of
 * extensions. Found fonts are cached in listFonts, and names that were not found are cached in
 * badFonts. The folder and extension lists are created lazily by Initial, starting with the
 * executing assembly's folder and the extensions .shx and .ttf. SetMainPath, AddPath and
 * AddExtension extend those lists. Cached entries store indexes into the lists, so existing items
 * must keep their positions once anything is cached. Any exception inside FindFont makes it return
 * an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.IO;
using System.Reflection;

namespace SAPR_Alpha
{
    /// <summary>
    /// A cached hit: name is the lowercased file name without extension, and path and extension are
    /// indexes into TableFont's fontPaths and fontExtensions lists.
    /// </summary>
    public class FontElement
    {
        public string name;
        public int path;
        public int extension;
    }

    /// <summary>
    /// Таблица поиска шрифтов
    /// </summary>
    public static class TableFont
    {
        /// <summary>
        /// массив путей поиска шрифта
        /// </summary>
        private static List<string> fontPaths = null;
        /// <summary>
        /// массив расширений файлов поиска
        /// </summary>
        private static List<string> fontExtensions = null;
        /// <summary>
        /// массив имен шрифтов, которые не найдены
        /// </summary>
        private static List<string> badFonts = new List<string>();
        /// <summary>
        /// Список шрифтов и указателей на пути поиска
        /// </summary>
        private static List<FontElement> listFonts = new List<FontElement>();
        /// <summary>
        /// Признак инициализации
        /// </summary>
        private static bool isInit = false;

        /// <summary>
        /// Устанавливает путь поиска
        /// </summary>
        /// <param name="_path">Путь</param>
        /// <param name="_priority">Является ли путь приоритетным</param>
        static void setPath(string _path, bool _priority)
        {
            if (!isInit)
            {
                Initial();
            }
            // A trailing backslash is required because FindFont builds file paths by plain
            // concatenation of folder, name and extension.
            if (!_path.EndsWith(@"\"))
            {
                _path += @"\";
            }
            // A duplicate path or a folder that does not exist is ignored without any error.
            if ((fontPaths.IndexOf(_path) == -1) && Directory.Exists(_path))
            {
                // A priority path goes to the front only while the cache is empty, because
                // inserting it later would shift the folder indexes stored in listFonts; after
                // that it is appended instead.
                if (_priority && (listFonts.Count < 1))
                {
                    fontPaths.Insert(0, _path);
                }
                else
                {
                    fontPaths.Add(_path);
                }
                if (_priority)
                {
                    // Clearing the misses lets names that failed before be searched again, now
                    // including the new folder.
                    badFonts.Clear();
                }
            }
        }

        /// <summary>
        /// Установка приоритетного пути поика
        /// </summary>
        /// <param name="_path">путь</param>
        public static void SetMainPath(string _path)
        {
            setPath(_path, true);
        }

        /// <summary>
        /// Добавление пути поиска
        /// </summary>
        /// <param name="_path">путь поиска</param>
        public static void AddPath(string _path)
        {
            setPath(_path, false);
        }

        /// <summary>
        /// Добавление расширения поиска
        /// </summary>
        /// <param name="_extension">Расшренин</param>
        public static void AddExtension(string _extension)
        {
            if (!isInit)
            {
                Initial();
            }
            if (fontExtensions.IndexOf(_extension) == -1)
            {
                fontExtensions.Add(_extension);
            }
        }

        /// <summary>
        /// Инициализация класса
        /// </summary>
        static void Initial()
        {
            if (fontExtensions == null)
            {
                fontExtensions = new List<string>();

                fontExtensions.Add(".shx");
                fontExtensions.Add(".ttf");
            }

            if (fontPaths == null)
            {
                fontPaths = new List<string>();
                fontPaths.Add(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\");
            }
            isInit = true;
        }

        /// <summary>
        /// Функция полного пути к файлу шрифта
        /// </summary>
        /// <param name="_fontName">имя шрифта</param>
        /// <returns>Полное имя шрифта</returns>
        public static string FindFont(string _fontName)
        {
            try
            {
                if (!isInit)
                {
                    Initial();
                }
                // A name already in badFonts returns empty at once without touching the disk. This
                // check uses the name exactly as passed, before it is lowercased.
                if ((fontPaths != null) && (fontPaths.Count > 0) && (badFonts.IndexOf(_fontName) == -1))
                {
                    string fileName = System.IO.Path.GetFileName(_fontName).ToLower();
                    string extName = System.IO.Path.GetExtension(fileName);
                    int indexExtension = -1;
                    FontElement element = null;
                    if (extName.Length > 0)
                    {
                        // For example, "Txt.SHX" gives fileName "txt" and extName ".shx", which is
                        // index 0 in the default extension list.
                        fileName = fileName.Substring(0, fileName.Length - extName.Length);
                        indexExtension = fontExtensions.IndexOf(extName);
                        if (indexExtension >= 0)
                        {
                            element = listFonts.FirstOrDefault(fnt => (fnt.name == fileName) && (fnt.extension == indexExtension));
                        }
                    }

                    // With no extension, an unregistered one, or no exact match, any cached entry
                    // with the same base name is returned, whatever its extension.
                    if (element == null)
                    {
                        element = listFonts.FirstOrDefault(fnt => (fnt.name == fileName));
                    }

                    if (element != null)
                    {
                        return fontPaths[element.path] + element.name + fontExtensions[element.extension];
                    }

                    // A given extension narrows the disk search to that extension alone, even if
                    // it is not registered; otherwise every known extension is tried, in list
                    // order, for each folder in order.
                    List<string> lstExtensions = fontExtensions;
                    if (extName.Length > 0)
                    {
                        lstExtensions = new List<string>();
                        lstExtensions.Add(extName);
                    }

                    for (int indPath = 0; indPath < fontPaths.Count; indPath++)
                    {
                        foreach (string tmpExt in lstExtensions) 
                        {
                            if (System.IO.File.Exists(fontPaths[indPath] + fileName + tmpExt))
                            {
                                // An unregistered extension that matched a file is added to the
                                // list first, so the IndexOf call below returns a valid index.
                                if ((indexExtension < 0) && (extName.Length > 0))
                                {
                                    fontExtensions.Add(extName);
                                }
                                element = new FontElement();
                                element.name = fileName;
                                element.path = indPath;
                                element.extension = fontExtensions.IndexOf(tmpExt);
                                listFonts.Add(element);
                                return fontPaths[element.path] + element.name + fontExtensions[element.extension];
                            }
                        }
                    }
                    // This is reached only when no folder holds the file; the miss stays cached
                    // until a priority path is set.
                    badFonts.Add(_fontName);
                }
            }
            catch (Exception)
            { 
            }
            return string.Empty;
        }
    }//end class TableFont
}
