/*
 * Provides a display version string for the web application. Version reads the first line of
 * ~/version.txt when that file exists; otherwise it falls back to "ver. " plus the assembly
 * version. The result is cached in _VersionString after the first call. The static helpers turn
 * any reflection or file error into an empty string or an empty AssemblyName.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Web;

namespace LansaLor.SWSCore
{
    /// <summary>
    /// Represents the version of the Qualelix soure code files that were used to build the application,
    /// and runtime settings regarding the version.
    /// </summary>
    public class VersionSettings : IVersionSettings
    {
        readonly HttpServerUtilityBase _Server;
        string _VersionString;

        readonly ILocalDiskAccess _LocalDiskAccess;

        public static string GetSafeAssemblyVersion()
        {
            try
            {
                // If the name lookup fell back to an empty AssemblyName, its Version is null and
                // this call throws, which the catch turns into an empty string.
                return GetSafeAssemblyName().Version.ToString();
            }
            catch(Exception)
            {
                return string.Empty;
            }
        }

        public static string GetAssemblyProductVersion()
        {
            try
            {
                return 
                    FileVersionInfo
                        .GetVersionInfo(typeof(VersionSettings).Assembly.Location)
                        .ProductVersion;
            }
            catch(Exception)
            {
                return string.Empty;
            }
        }

        public static AssemblyName GetSafeAssemblyName()
        {
            try
            {
                return new AssemblyName(typeof(VersionSettings).Assembly.FullName);
            }
            catch (Exception)
            {
                return new AssemblyName();
            }
        }

        public VersionSettings(HttpServerUtilityBase server, ILocalDiskAccess localDiskAccess)
        {
            _Server = server;
            _LocalDiskAccess = localDiskAccess;
        }

        public string Version
        {
            // Once set, the cached value is returned without reading the disk again; an empty
            // string also counts as cached.
            get { return _VersionString ?? _GetVersionString(); }
        }

        string _GetVersionString()
        {
            try
            {
                var filePath = _Server.MapPath("~/version.txt");
                if (_LocalDiskAccess.FileExists(filePath))
                {
                    // Only the first line is kept, split on Environment.NewLine; an empty file
                    // gives "".
                    _VersionString = _LocalDiskAccess.ReadAllText(filePath).Split(new[] {Environment.NewLine}, StringSplitOptions.None).FirstOrDefault();
                    return _VersionString;
                }

                var assemblyVersion = GetSafeAssemblyVersion();
                return _VersionString = string.IsNullOrEmpty(assemblyVersion) ? assemblyVersion : string.Concat("ver. ", assemblyVersion);
            }
            catch(Exception)
            {
                return _VersionString = string.Empty;
            }
        }
    }
}
