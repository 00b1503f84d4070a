/*
 * Builds the query string for a dispute search. ToString always starts with a location clause,
 * writing MerchantId after a literal loc_ prefix, then appends an AND clause for each criterion
 * that is set, in a fixed order: due, last-update and received date ranges, then amount, action
 * code and status. Each date range adds a start_/end_ pair whose yyyy-MM-dd dates sit between
 * URL-encoded single quotes (%27). Status goes through DisputeCodes.ToText.
 */
using System;
using System.Text;
using PaymentProcessing.Processors;


namespace PaymentProcessing.Forte.Service
{
    internal class DisputeFilter
    {
        #region Dispute Filter Attributes

        /// <summary>
        /// Goes after a literal loc_ prefix in the first clause, so an id of 456 gives
        /// location_id+eq+loc_456 and a value that already carries loc_ gives loc_loc_.
        /// </summary>
        public String MerchantId { get; set; } // location token

        public DateRange DueDate { get; set; }

        public DateRange LastUpdated { get; set; }

        public DateRange ReceivedDate { get; set; }

        public string ActionCode { get; set; }

        public DisputeStatus Status { get; set; }

        /// <summary>
        /// A null Amount compares false against 0 in ToString, so null, zero and negative values
        /// all leave out the amount clause.
        /// </summary>
        public Decimal? Amount { get; set; }

        #endregion

        #region overrides

        public override string ToString()
        {
            var str = new StringBuilder();
            str.AppendFormat("filter=location_id+eq+loc_{0}", MerchantId);

            // The {0} placeholder appears twice, so one field name fills both halves; DueDate
            // gives +AND+start_due_date+eq+%27yyyy-MM-dd%27+and+end_due_date+eq+%27yyyy-MM-dd%27.
            if (DueDate != null)
                str.AppendFormat("+AND+start_{0}+eq+%27{1:yyyy-MM-dd}%27+and+end_{0}+eq+%27{2:yyyy-MM-dd}%27", 
                    "due_date", DueDate.FromDate, DueDate.ThruDate);

            if (LastUpdated != null)
                str.AppendFormat("+AND+start_{0}+eq+%27{1:yyyy-MM-dd}%27+and+end_{0}+eq+%27{2:yyyy-MM-dd}%27",
                    "last_update_date", LastUpdated.FromDate, LastUpdated.ThruDate);

            if (ReceivedDate != null)
                str.AppendFormat("+AND+start_{0}+eq+%27{1:yyyy-MM-dd}%27+and+end_{0}+eq+%27{2:yyyy-MM-dd}%27",
                    "received_date", ReceivedDate.FromDate, ReceivedDate.ThruDate);

            // Amount
            if (Amount > 0)
                str.AppendFormat("+AND+amount+eq+{0}", Amount);

            // Action Code
            if(!string.IsNullOrWhiteSpace(ActionCode))
                str.AppendFormat("+AND+action_code+eq+{0}", ActionCode);

            // Status
            if (Status != DisputeStatus.UnKnown)
                str.AppendFormat("+AND+status+eq+{0}", DisputeCodes.ToText(Status));

            return str.ToString();
        }

        private static string GetDateFilter(DateRange range, string filterName)
        {
            return string.Format("+and+start_{0}+eq+%27{1}%27+and+end_{2}+eq+%27{3}%27"
                , filterName, range.FromDate, filterName, range.ThruDate);

        }

        #endregion
    }
}
