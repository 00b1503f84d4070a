using System;

namespace PaymentProcessing.Models {
  /// <summary>
  /// Payment line item class.
  /// </summary>
  public class PaymentLineItem {
    /// <summary>
    /// Gets or sets Entered Date.
    /// </summary>
    public DateTime EnteredDate { get; set; }

    /// <summary>
    /// Gets or sets Submit Date.
    /// </summary>
    public string SubmitDate { get; set; }

    /// <summary>
    /// Gets or sets Description.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets Type.
    /// </summary>
    public string Type { get; set; }

    /// <summary>
    /// Gets or sets Amount.
    /// </summary>
    public string Amount { get; set; }

    /// <summary>
    /// Gets or sets Method.
    /// </summary>
    public string Method { get; set; }

    /// <summary>
    /// Gets or sets Status.
    /// </summary>
    public string Status { get; set; }

    /// <summary>
    /// Gets or sets Invoice Type UAIM.
    /// </summary>
    public string TypeUaim { get; set; }

    /// <summary>
    /// Gets or sets Invoice Number.
    /// </summary>
    public int InvoiceNumber { get; set; }

    /// <summary>
    /// Gets or sets Job Number.
    /// </summary>
    public string JobNumber { get; set; }
  }
}
