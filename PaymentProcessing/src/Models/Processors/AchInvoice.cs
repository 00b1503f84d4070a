/*
 * Maps rows from an ACH invoice query into AchInvoice objects, one object per row, reading columns
 * by name.
 */
using System.Collections.Generic;

using MelneRex.Data;

namespace PaymentProcessing.Models.Processors {
	public class AchInvoice {
    public int AchInvoiceId { get; set; }
    public int InvoiceNumber { get; set; }
    public decimal InvoiceAmount { get; set; }
    public decimal InvoiceNetDue { get; set; }
    public int DepositCheckDetailId { get; set; }

    /// <summary>
    /// Calls Read until it returns false, so the reader is consumed to its end but not closed or
    /// disposed. No rows give an empty list, not null.
    /// </summary>
    public static IList<AchInvoice> ReadAchInvoices(System.Data.IDataReader reader) {
      List<AchInvoice> result = new List<AchInvoice>();

      while (reader.Read()) {
        // Each NULL column becomes 0 through GetValueOrDefault, so a missing id or amount cannot
        // be told apart from a real zero.
        result.Add(new AchInvoice {
          AchInvoiceId= reader.ReadInt("ACH_Invoice_Id").GetValueOrDefault(),
          InvoiceNumber=reader.ReadInt("Invoice_Number").GetValueOrDefault(),
          InvoiceAmount= reader.ReadDecimal("Amount").GetValueOrDefault(),
          InvoiceNetDue= reader.ReadDecimal("InvNetDue").GetValueOrDefault(),
          DepositCheckDetailId=reader.ReadInt("Deposit_Check_Detail_Id").GetValueOrDefault()
        });
      }

      return result;
    }
	}
}
