// Stand-in for the ZetaLongPaths NuGet package, which the registry here does not serve: the members App calls, on System.IO.
using System;
using System.IO;

namespace ZetaLongPaths
{
    /// <summary>
    /// Paths go through System.IO here, unlike ZetaLongPaths, which calls Win32 file APIs directly
    /// to handle overlong paths.
    /// </summary>
    public class ZlpDirectoryInfo
    {
        private readonly DirectoryInfo _info;

        public ZlpDirectoryInfo(string path)
        {
            _info = new DirectoryInfo(path);
        }

        public string FullName => _info.FullName;

        public ZlpFileInfo[] GetFiles(SearchOption searchOption) => Array.ConvertAll(_info.GetFiles("*", searchOption), file => new ZlpFileInfo(file.FullName));
    }

    public class ZlpFileInfo
    {
        private readonly FileInfo _info;

        public ZlpFileInfo(string path)
        {
            _info = new FileInfo(path);
        }

        public string Name => _info.Name;
        public bool Exists => _info.Exists;
        public DateTime LastWriteTime => _info.LastWriteTime;
        public string DirectoryName => _info.DirectoryName;

        public void CopyTo(string destinationPath, bool overwrite) => _info.CopyTo(destinationPath, overwrite);
    }
}
