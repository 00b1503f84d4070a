/*
 * Represents a span of time whose end never precedes its start, built from two dates or from a
 * start and a non-negative span.
 */
using System;

namespace PaymentProcessing.Processors
{
    public class DateRange
    {
        public DateRange(DateTime from , DateTime thru)
        {
            if (from > thru)
                throw new ArgumentOutOfRangeException("thru");

            FromDate = from;
            ThruDate = thru;
        }

        /// <summary>
        /// For example, a start of 10:00 with a two-hour span gives a ThruDate of 12:00; a zero
        /// span yields equal dates.
        /// </summary>
        public DateRange(DateTime from, TimeSpan span)
        {
            if (span < TimeSpan.Zero)
                throw new ArgumentOutOfRangeException("span");

            FromDate = from;
            ThruDate = from + span;
        }

        public DateTime FromDate { get;  }
        public DateTime ThruDate { get;  }

        public TimeSpan Span { get { return ThruDate - FromDate; }}
    }
}
