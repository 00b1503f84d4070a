using System;
using System.IO;
using MelneRex;
using Microsoft.Win32;
using LansaLor.SWSCore;

namespace LansaLor.SWSWrappers
{
    public class ContentTypeDictionary : IContentTypeDictionary
    {
        /// <summary>
        /// Looks up the MIME type under HKEY_CLASSES_ROOT by the extension with its dot, such as
        /// ".pdf". A missing key makes OpenSubKey return null, so GetValue throws, and the catch
        /// turns that and any other failure into "application/unknown".
        /// </summary>
        public string GetFileContentType(string fileName)
        {
            try
            {
                // Get the extension to check.
                string ContentType = Path.GetExtension(fileName);

                // Open the registry key for the extension in question
                // and get the content type.
                using (RegistryKey rKey = Registry.ClassesRoot)
                using (RegistryKey rSubKey = rKey.OpenSubKey(ContentType))
                {
                    return rSubKey.GetValue("Content Type", 
                        "application/unknown").ToStringOrDefault("application/unknown");
                }
            }
            catch  //If no content type, return "A Shot In The Dark".
            {
                return "application/unknown";
            }
        }
    }
}
