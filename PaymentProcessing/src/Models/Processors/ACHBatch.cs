/*
 * Plain data holder for one ACH batch record: codes, merchant and branch, archive file name, two
 * flags kept as strings, and dates with who submitted and posted.
 */
namespace PaymentProcessing.Models.Processors {
	public class ACHBatch {
    public string BatchCode { get; set; }
    public string MerchantId { get; set; }
    public string ArchiveFileName { get; set; }
    public string Closed { get; set; }
    public string Returned { get; set; }
    /// <summary>
    /// Non-nullable DateTime, so a date never set reads as DateTime.MinValue.
    /// </summary>
    public System.DateTime HoldDate { get; set; }
    public string TypeCAB { get; set; }
    public int DepositBatchId { get; set; }
    public System.DateTime SubmittedDate { get; set; }
    public string SubmittedBy { get; set; }
    public System.DateTime PostedDate { get; set; }
    public string PostedBy { get; set; }
    public string BranchCode { get; set; }
  }
}
