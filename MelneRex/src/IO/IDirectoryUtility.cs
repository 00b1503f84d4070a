#region

using System;

#endregion

namespace MelneRex.IO {
    /// <summary>
    ///    Performs directory-level operations on system
    /// </summary>
    public interface IDirectoryUtility {
        /// <summary>
        ///    Returns whether a path exists
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        bool Exists(String directoryPath);

        /// <summary>
        ///    Returns an array of all file paths in the given directory
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        String[] GetFilePaths(String directoryPath);

        /// <summary>
        ///    Returns an array of all file paths in the given directory based on the search string
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        String[] GetFilePaths(String directoryPath, String filter);

        /// <summary>
        ///     Returns an array of all subdirectories in the given root directory
        /// </summary>
        /// <param name="rootPath"></param>
        /// <returns></returns>
        String[] GetDirectories(String rootPath);

        /// <summary>
        ///    Deletes a directory
        /// </summary>
        /// <returns>True if operation succeeded</returns>
        Boolean DeleteDirectory(String directoryPath);

        /// <returns>True if operation succeeded</returns>
        Boolean CreateDirectory(String directoryPath);

        /// <summary>
        /// Gets the name of the current directory
        /// </summary>
        /// <returns>The name of the directory</returns>
        String GetDirectoryName(String directoryPath);
    }
}
