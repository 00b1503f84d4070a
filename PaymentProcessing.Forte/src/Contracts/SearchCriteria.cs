/*
 * Paging and filter input for searches: a page size and index, an organization id sent as
 * home_organization_id, and optional resource-specific filters.
 */
using System.Runtime.Serialization;

namespace PaymentProcessing.Forte.Contracts
{
    [DataContract]
    public class SearchCriteria
    {
        /// <summary>
        /// Both ints default to 0 and are always written, since EmitDefaultValue is not turned off.
        /// </summary>
        [DataMember(Name = "page_size")]
        public int PageSize { get; set; }
        [DataMember(Name = "page_index")]
        public int PageIndex { get; set; }
        [DataMember(Name = "home_organization_id")]
        public string OrganizationId { get; set; }
        [DataMember]
        public ResourceSpecific resource_specific { get; set; }
    }
}
