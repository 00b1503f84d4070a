/*
 * Lists the names of the immediate subdirectories under a root path.
 */
using System.Linq;

namespace MelneRex.IO
{
    public static class DirectoryWrapperExtensionMethods
    {
        public static string[] GetDirectoryNames(this IDirectoryUtility directory, string rootPath)
        {
            // Cuts rootPath plus one separator from each path, so root "C:\Data" with child
            // "C:\Data\Jobs" gives "Jobs". rootPath must not end in a separator. A missing root
            // gives an empty array.
            return directory.Exists(rootPath)
                ? directory.GetDirectories(rootPath).Select(path => path.Substring(rootPath.Length + 1)).ToArray()
                : new string[] { };
        }
    }
}
