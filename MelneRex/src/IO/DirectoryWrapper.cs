/*
 * Thin wrapper over System.IO.Directory behind IDirectoryUtility. The delete, create and name
 * methods catch every exception and report failure as false or an empty string, without the
 * reason.
 */
using System;
using System.IO;

namespace MelneRex.IO
{
    public class DirectoryWrapper : IDirectoryUtility
    {
        public bool Exists(string directoryPath)
        {
            return Directory.Exists(directoryPath);
        }

        public string[] GetFilePaths(string directoryPath)
        {
            // Returns full paths of files only, not subdirectories, and throws if the directory
            // does not exist.
            return Directory.GetFiles(directoryPath);
        }

        public string[] GetFilePaths(string directoryPath, string filter)
        {
            return Directory.GetFiles(directoryPath, filter);
        }

        public string[] GetDirectories(string rootPath)
        {
            return Directory.GetDirectories(rootPath);
        }

        public bool DeleteDirectory(string directoryPath)
        {
            try
            {
                // Non-recursive: a directory that still holds files or subdirectories makes Delete
                // throw, so this returns false.
                Directory.Delete(directoryPath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool CreateDirectory(string directoryPath)
        {
            try
            {
                // A directory that already exists is not an error, so this returns true for it
                // too.
                Directory.CreateDirectory(directoryPath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string GetDirectoryName(string directoryPath)
        {
            try
            {
                // Returns the last path segment, so "C:\Data\Jobs" gives "Jobs"; a path
                // DirectoryInfo rejects gives "".
                return new DirectoryInfo(directoryPath).Name;
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
