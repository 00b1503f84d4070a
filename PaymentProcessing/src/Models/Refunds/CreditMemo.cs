/*
 * Loads credit memo rows from a data reader into CreditMemo objects, turning NULL columns into
 * defaults and rounding both money fields to two decimals.
 */
using System;
using System.Collections.Generic;

using MelneRex.Data;

namespace PaymentProcessing.Models.Refunds {
  public class CreditMemo {
    public int CreditId { get; set; }
    public string TypeJSCO { get; set; }
    public int CreditNumber { get; set; }
    public string Description { get; set; }
    public DateTime? CreditDate { get; set; }
    public decimal Amount { get; set; }
    public decimal Balance { get; set; }
    public int CustomerSiteId { get; set; }

    /// <summary>
    /// Reads every remaining row in order and returns an empty list when there are none; the reader
    /// is left open.
    /// </summary>
    public static System.Collections.Generic.IList<CreditMemo> ReadCreditMemos(System.Data.IDataReader reader) {
      System.Collections.Generic.IList<CreditMemo> result = new System.Collections.Generic.List<CreditMemo>();

      while (reader.Read()) {
        // CreditDate is nullable, but GetValueOrDefault() turns a NULL date into
        // DateTime.MinValue, so it is never null here. Math.Round(value, 2) on decimals rounds
        // half to even: 12.345 becomes 12.34, 12.355 becomes 12.36.
        result.Add(new CreditMemo {
          CreditId = reader.ReadInt("Credit_Id").GetValueOrDefault(0),
          TypeJSCO = reader.ReadString("Type_JSCO",string.Empty),
          CreditNumber = reader.ReadInt("Credit_number").GetValueOrDefault(0),
          Description= reader.ReadString("Description",string.Empty),
          CreditDate= reader.ReadDate("credit_date").GetValueOrDefault(),
          Amount= Math.Round(reader.ReadDecimal("Amount").GetValueOrDefault(0m),2),
          Balance= Math.Round(reader.ReadDecimal("Balance").GetValueOrDefault(0m),2),
          CustomerSiteId= reader.ReadInt("Customer_Site_Id").GetValueOrDefault()
        });
      } // while

      return result;
    }

  } // class
} // namespace
