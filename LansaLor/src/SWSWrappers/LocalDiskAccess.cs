/*
 * Thin file-system adapter behind ILocalDiskAccess. The existence check and text read pass
 * straight to System.IO, and the permission helper raises a code-access demand for one path.
 */
using System.IO;
using System.Security.Permissions;
using LansaLor.SWSCore;

namespace LansaLor.SWSWrappers
{
    class LocalDiskAccess : ILocalDiskAccess
    {
        public bool FileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        public string ReadAllText(string filePath)
        {
            return File.ReadAllText(filePath);
        }

        public void DemandPermission(FileIOPermissionAccess access, string path)
        {
            var permission = new FileIOPermission(access, path);
            permission.Demand();
        }

        /// <summary>
        /// An existing directory gets a full-access demand, while a missing one is created without
        /// any demand.
        /// </summary>
        public void EnsureWritableDirectoryExists(string fullPath)
        {   
            if (Directory.Exists(fullPath))
            {
                this.DemandPermission(FileIOPermissionAccess.AllAccess, fullPath);
            }
            else
            {                
                Directory.CreateDirectory(fullPath);
            }
        }
    }
}
