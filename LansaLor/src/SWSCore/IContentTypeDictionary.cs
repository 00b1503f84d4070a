/*
 * Maps a file name to a content type; internal to this assembly.
 */
namespace LansaLor.SWSCore {
    internal interface IContentTypeDictionary {
        string GetFileContentType(string fileName);
    }
}
