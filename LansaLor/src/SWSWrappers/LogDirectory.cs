using System;
using System.IO;
using LansaLor.SWSCore;

namespace LansaLor.SWSWrappers
{
    /// <summary>
    /// The site's error log folder, App_Data/Logs under the web root (never served to browsers).
    /// </summary>
    public class LogDirectory : ILogDirectory
    {
        private readonly ILocalDiskAccess _LocalDiskAccess;

        public LogDirectory(ILocalDiskAccess localDiskAccess)
        {
            _LocalDiskAccess = localDiskAccess;
        }

        public string GetPathToWritableLogDirectory()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "Logs");
            _LocalDiskAccess.EnsureWritableDirectoryExists(path);
            return path;
        }
    }
}
