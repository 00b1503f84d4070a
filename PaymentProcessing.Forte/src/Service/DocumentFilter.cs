/*
 * Builds the query string for a document search. ToString always starts with a resource clause,
 * with Resource defaulting to "dispute". It adds a received_date start/end pair, with yyyy-MM-dd
 * dates in %27 quotes, when ReceivedDate is set, and a type clause when FileType is not blank.
 */
using System;
using System.Text;
using PaymentProcessing.Processors;

namespace PaymentProcessing.Forte.Service
{
    internal class DocumentFilter
    {
        // Default
        public String Resource { get; set; } = "dispute";

        public DateRange ReceivedDate { get; set; }

        // file type = image
        public string FileType { get; set; }
        

        public override string ToString()
        {
            var str = new StringBuilder();
            str.AppendFormat("filter=resource+eq+{0}", Resource);

            if (ReceivedDate != null)
                str.AppendFormat("+AND+start_{0}+eq+%27{1:yyyy-MM-dd}%27+and+end_{0}+eq+%27{2:yyyy-MM-dd}%27",
                    "received_date", ReceivedDate.FromDate, ReceivedDate.ThruDate);

            // File Type
            if (!string.IsNullOrWhiteSpace(FileType))
                str.AppendFormat("+AND+type+eq+{0}", FileType);

            return str.ToString();
        }

    }
}
