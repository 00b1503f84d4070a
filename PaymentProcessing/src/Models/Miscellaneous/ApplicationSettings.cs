/*
 * Application-wide switches for automatically submitting and posting transactions, including
 * previously funded ones, plus the code of the user who last changed them.
 */
namespace PaymentProcessing.Models.Miscellaneous
{
    public class ApplicationSettings
    {
        public string LastModifiedUserCode { get; set; } = "";

        public bool AutomateSubmitTransactions { get; set; }

        public bool AutomatePostTransactions { get; set; }
        public bool AutomatePreviouslyFundedPostTransactions { get; set; }
    }
}
