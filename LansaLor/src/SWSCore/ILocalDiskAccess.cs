/*
 * Wraps file existence checks, text reads, permission demands for a path, and creation of a
 * writable directory.
 */
using System.Security.Permissions;

namespace LansaLor.SWSCore {
    public interface ILocalDiskAccess {
        bool FileExists(string filePath);
        string ReadAllText(string filePath);
        void DemandPermission(FileIOPermissionAccess access, string path);
        void EnsureWritableDirectoryExists(string fullPath);
    }
}
