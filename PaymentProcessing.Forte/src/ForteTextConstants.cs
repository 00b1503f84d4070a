using System;
using System.ComponentModel;

namespace PaymentProcessing.Forte
{
  /// <summary>
  /// Actions for Forte.
  /// </summary>
  internal class ForteActions {
    /// <summary>Sale. Resolves to: "sale"</summary>
    public const string Sale = "sale";
    /// <summary>Credit. Resolves to: "credit"</summary>
    public const string Credit = "credit";
    /// <summary>Void. Resolves to: "void"</summary>
    public const string Void = "void";
    /// <summary>Reverse. Resolves to: "reverse"</summary>
    public const string Reverse = "reverse";
    /// <summary>Capture. Resolves to: "capture"</summary>
    public const string Capture = "capture";
  }

  /// <summary>
  /// Dispute Code utility class.
  /// </summary>
  public static class DisputeCodes {
    /// <summary>
    /// Returns formatted string for a code and its description. If description is null or empty the code is returned.
    /// </summary>
    /// <param name="code">Code to format.</param>
    /// <param name="description">Description to format with Code.</param>
    public static string FormatCode(string code, string description) {
      // A null, empty or whitespace description returns the code as is, even when the code is
      // null.
      if (string.IsNullOrWhiteSpace(description))
        return code;

      // Avoids output like "CHGM - CHGM" when the description merely repeats the code.
      if (code == description)
        return code;

      // For example, ("CHGM", "Charge Merchant") gives "CHGM - Charge Merchant".
      return string.Format("{0} - {1}", code, description);
    }

    /// <summary>Provides the description for the dispute action code.</summary>
    /// <param name="code">Dispute Action Code(6 digits).</param>
    /// <returns>Returns the textual description or null if none found.</returns>
    public static string ActionDescription(string code) {
      // Matching is exact and case-sensitive against four-letter codes, so "chgm" returns null.
      // Several codes share a description, such as CBRV/IREP and PCCR/PICR/PIDB.
      switch (code) {
        case "CHGM": return "Charge Merchant";
        case "MREV": return "Merchant Reversal of Chargeback";
        case "MDNL": return "Merchant Denial";
        case "CBRV": return "Create Outgoing Representment";
        case "IREP": return "Create Outgoing Representment";
        case "PADM": return "Pre-Arbitration/Pre-Compliance Debit Merchant";
        case "PARE": return "Pre-Arbitration/Pre-Compliance Response";
        case "PARB": return "Incoming Visa Pre-Arbitration Request";
        case "MACP": return "Merchant Accept";
        case "PMCR": return "Arbitration/Pre-Compliance Credit Merchant";
        case "PMDB": return "Arbitration/Pre-Compliance Debit Merchant";
        case "CDNL": return "Denial of Collection";
        case "COLL": return "Collection Letter Ordered";
        case "CACP": return "Accept of Collection";
        case "CREV": return "Operation Reversal of Chargeback";
        case "PCHG": return "Pending Charge Off";
        case "PCCR": return "Arbitration";
        case "PICR": return "Arbitration";
        case "PIDB": return "Arbitration";
        case "PCMP": return "Pre-Compliance Prenote";
        case "RTLV": return "Request for Transaction Information";
        case "DRFT": return "Request for Credit Card Draft Retrieval";
        default:
          return null;
      }
    }

    /// <summary>Provides description for the dispute adjustment code.</summary>
    /// <param name="code">Dispute Adjustment Code (6 digits).</param>
    /// <returns>Returns the textual description or null if none found.</returns>
    public static string AdjustmentDescription(string code) {
      switch (code) {
        // DRFT also appears in ActionDescription with different text. The result depends on which
        // table the caller uses.
        case "DRFT": return "Credit Card Draft Retrieval";
        case "PNOT": return "Chargeback/Pre-Compliance Prenotification";
        case "CHBK": return "Chargeback Action Item";
        default:
          return null;
      }
    }

    /// <summary>Parses a dispute status code into its enumerated value. If not found: <see cref="Processors.DisputeStatus.None"/> is result.</summary>
    /// <param name="code">Code to parse into <see cref="Processors.DisputeStatus"/> type..</param>
    /// <returns>Parsed status value.</returns>
    public static Processors.DisputeStatus ParseStatus(string code) {
      // Matching is case-sensitive. Both the spaced and underscored forms of "documents needed"
      // are accepted, and null or unknown text gives None.
      switch (code) {
        case "documents needed":
        case "documents_needed": return Processors.DisputeStatus.Documents_Needed;
        case "reviewing": return Processors.DisputeStatus.Reviewing;
        case "pending": return Processors.DisputeStatus.Pending;
        case "won": return Processors.DisputeStatus.Won;
        case "lost": return Processors.DisputeStatus.Lost;
        case "recalled": return Processors.DisputeStatus.Recalled;
        case "expired": return Processors.DisputeStatus.Expired;
        case "deleted": return Processors.DisputeStatus.Deleted;
        default:
          return Processors.DisputeStatus.None;
      }
    }

    /// <summary>Returns the code representation for a Dispute status.</summary>
    /// <param name="value">Dispute status value to get the code for.</param>
    /// <returns>Code for the status requested. If not found nothing is returned</returns>
    public static string ToText(this Processors.DisputeStatus value) {
      // Always emits the underscore form, so each listed status round-trips through ParseStatus.
      switch (value) {
        case Processors.DisputeStatus.Documents_Needed: return "documents_needed";
        case Processors.DisputeStatus.Reviewing: return "reviewing";
        case Processors.DisputeStatus.Pending: return "pending";
        case Processors.DisputeStatus.Won: return "won";
        case Processors.DisputeStatus.Lost: return "lost";
        case Processors.DisputeStatus.Recalled: return "recalled";
        case Processors.DisputeStatus.Expired: return "expired";
        case Processors.DisputeStatus.Deleted: return "deleted";
      }

      // Reached for None or any unlisted status. ParseStatus maps this empty string back to None.
      return string.Empty;
    }

    /// <summary>Parses a file type string into its enumerated value. If not found: <see cref="Processors.FileType.None"/> is result.</summary>
    /// <param name="code">Code to parse into <see cref="Processors.FileType"/> type..</param>
    /// <returns>Parsed status value.</returns>
    public static Processors.FileType ParseFileType(string code) {
      // Matching is case-sensitive, so "JPG" or ".pdf" gives None. jpg/jpeg and tif/tiff collapse
      // to one value each.
      switch (code) {
        case "txt": return Processors.FileType.txt;
        case "bmp": return Processors.FileType.bmp;
        case "jpg":
        case "jpeg": return Processors.FileType.jpeg;
        case "pdf": return Processors.FileType.pdf;
        case "png": return Processors.FileType.png;
        case "tif":
        case "tiff": return Processors.FileType.tiff;
        default:
          return Processors.FileType.None;
      }
    }
  }
}
