using System;
using System.IO;

namespace TeighaUtils
{
    /// <summary>
    /// Stores a path below a base folder relative to it (".\fonts"), so settings stay valid when the
    /// program folder moves; other paths are kept as they are.
    /// </summary>
    public static class PathPack
    {
        const string c_Relative = ".\\";

        public static string pathPack(string _path, string _baseDir)
        {
            if (string.IsNullOrEmpty(_path) || string.IsNullOrEmpty(_baseDir))
                return _path;
            string baseDir = _baseDir.TrimEnd('\\', '/');
            if (string.Equals(_path.TrimEnd('\\', '/'), baseDir, StringComparison.OrdinalIgnoreCase))
                return c_Relative;
            if (_path.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) && (_path[baseDir.Length] == '\\' || _path[baseDir.Length] == '/'))
                return c_Relative + _path.Substring(baseDir.Length + 1);
            return _path;
        }

        public static string pathUnpack(string _path, string _baseDir)
        {
            if (string.IsNullOrEmpty(_path) || !_path.StartsWith(c_Relative))
                return _path;
            return Path.Combine(_baseDir, _path.Substring(c_Relative.Length));
        }
    }
}
