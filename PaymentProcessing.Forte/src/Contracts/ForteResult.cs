using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PaymentProcessing.Forte.Contracts
{
    /// <summary>
    /// One page of a list (GET) call: the rows, the total count over all pages, and the paging
    /// that produced this page.
    /// </summary>
    [DataContract]
    public class ForteResult<T>
    {
        [DataMember(Name = "number_results")]
        public int NumberOfResults { get; set; }
        [DataMember(Name = "search_criteria")]
        public SearchCriteria SearchCriteria { get; set; }
        /// <summary>
        /// A missing results array leaves the list null.
        /// </summary>
        [DataMember(Name = "results")]
        public List<T> Results { get; set; }
    }
}
