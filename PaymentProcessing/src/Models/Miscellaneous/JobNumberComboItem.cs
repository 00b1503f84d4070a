/*
 * Job number paired with a description, shown under a "Job Number" heading in a selection list.
 */
using System.ComponentModel;

namespace PaymentProcessing.Models.Miscellaneous
{
    public class JobNumberComboItem
    {
        [DisplayName("Job Number")]
        public string JobNumber { get; set; }
        public string Description { get; set; }
    }
}
