/*
 * Describes an uploaded file and builds one from a path. MakeDocument reads the file's size
 * through FileInfo and derives FileType from the extension, leaving ids, description, user and
 * upload date for the caller to fill.
 */
using System;
using System.IO;

namespace PaymentProcessing.Processors
{
    public class Document : IDocument
    {
        public string DocumentId { get; set; }
        public string ReferenceId { get; set; }
        public string File { get; set; }
        public string Description { get; set; }
        public FileType FileType { get; set; }
        public int Size { get; set; }
        public string UserCode { get; set; }
        public DateTime UploadDate { get; set; }

        static public Document MakeDocument(string filename)
        {
            var fileInfo = new FileInfo(filename);

            return new Document
            {
                File = filename,
                Size = fileInfo.Exists ? (int)fileInfo.Length : 0,
                FileType = TypeFromExtension(fileInfo.Extension.TrimStart('.'))
            };
        }

        /// <summary>
        /// Tries a case-insensitive match against the FileType names first. If that fails, "jpg"
        /// and "tif" in any case map to jpeg and tiff; anything else becomes Unknown, including the
        /// empty extension of a name without a dot.
        /// </summary>
        static private FileType TypeFromExtension(string extension)
        {
            var type = FileType.Unknown;

            if (Enum.TryParse(extension, true, out type)) return type;

            switch(extension.ToLower())
            {
                case "jpg": return FileType.jpeg;

                case "tif": return FileType.tiff;
            }

            return FileType.Unknown;
        }
    }
}
