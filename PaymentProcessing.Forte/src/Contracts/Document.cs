using System.Runtime.Serialization;

namespace PaymentProcessing.Forte.Contracts
{
    /// <summary>
    /// Document uploaded for a resource (a dispute). Sent as the JSON part of the multipart upload
    /// and returned by the document list; unset members are left out.
    /// </summary>
    [DataContract]
    public class Document
    {
        [DataMember(Name = "document_id", EmitDefaultValue = false, IsRequired = false)]
        public string DocumentId { get; set; }
        /// <summary>
        /// The kind of resource, e.g. "dispute".
        /// </summary>
        [DataMember(Name = "resource", EmitDefaultValue = false, IsRequired = false)]
        public string Resource { get; set; }
        [DataMember(Name = "resource_id", EmitDefaultValue = false, IsRequired = false)]
        public string ResourceId { get; set; }
        /// <summary>
        /// File type as text: jpeg, png, tiff, txt, bmp or pdf.
        /// </summary>
        [DataMember(Name = "type", EmitDefaultValue = false, IsRequired = false)]
        public string DocumentType { get; set; }
        [DataMember(Name = "description", EmitDefaultValue = false, IsRequired = false)]
        public string Description { get; set; }
        [DataMember(Name = "size", EmitDefaultValue = false, IsRequired = false)]
        public int Size { get; set; }
        [DataMember(Name = "file", EmitDefaultValue = false, IsRequired = false)]
        public string File { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string received_date { get; set; }
    }
}
