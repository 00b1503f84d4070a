/*
 * Maps between the Forte card code strings and the AllowedMethods flags. ListMethods turns flags
 * into a comma-separated code list for the checkout page, NormalizeCardType cleans up one incoming
 * card code, and CardTypeToAllowedMethod maps a free-text card name back to a single flag.
 */
using PaymentProcessing.Processors;
using System.Collections.Generic;

namespace PaymentProcessing.Forte
{
  /// <summary>
  /// Forte processor card codes.
  /// </summary>
  internal static class CardCodes {
    /// <summary>Visa code: visa</summary>
    public const string Visa = "visa";
    /// <summary>Mastercard code: mast</summary>
    public const string Mastercard = "mast";
    /// <summary>Discover code: disc</summary>
    public const string Discover = "disc";
    /// <summary>American Express code: amex</summary>
    public const string AmericanExpress = "amex";
    /// <summary>JCB code: jcb</summary>
    public const string JCB = "jcb";
    /// <summary>Diners code: dine</summary>
    public const string Diners = "dine";

    /// <summary>ACH (Electronic Check) code: echeck</summary>
    public const string ACH = "echeck";

    /// <summary>
    /// Appends one code per set flag in a fixed order, ACH first, joined by commas. For example,
    /// Visa plus ACH gives "echeck,visa", and AllowedMethods.None gives an empty string.
    /// </summary>
    internal static string ListMethods(AllowedMethods a) {
      var sl = new List<string>();

      if (a.HasFlag(AllowedMethods.ACH))
        sl.Add(ACH);

      if (a.HasFlag(AllowedMethods.Visa))
        sl.Add(Visa);

      if (a.HasFlag(AllowedMethods.MasterCard))
        sl.Add(Mastercard);

      if (a.HasFlag(AllowedMethods.Discover))
        sl.Add(Discover);

      if (a.HasFlag(AllowedMethods.AmericanExpress))
        sl.Add(AmericanExpress);

      if (a.HasFlag(AllowedMethods.Diners))
        sl.Add(Diners);

      if (a.HasFlag(AllowedMethods.JCB))
        sl.Add(JCB);

      return string.Join(",", sl);
    }

    /// <summary>
    /// Matching is case-insensitive through ToLower, but only the "amer"/"amex" and "jbc"/"jcb"
    /// spellings are rewritten. Any other input comes back as passed, casing included, so "VISA"
    /// stays "VISA" while "AMER" becomes "amex".
    /// </summary>
    internal static string NormalizeCardType(string ct) {
      switch (ct.ToLower()) {
        case "amer":
        case AmericanExpress:
          return AmericanExpress;
        case "jbc":
        case JCB:
          return JCB;
        default:
          return ct;
      }
    }

    /// <summary>
    /// Matching is case-insensitive through ToUpper, and each card accepts several spellings. Any
    /// unrecognised name returns AllowedMethods.None rather than throwing.
    /// </summary>
    internal static AllowedMethods CardTypeToAllowedMethod(string ct) {
      switch (ct.ToUpper()) {
        case "VISA":
          return AllowedMethods.Visa;
        case "MC":
        case "MASTERCARD":
        case "MASTER CARD":
          return AllowedMethods.MasterCard;
        case "DISCOVER":
        case "DISCOVER CARD":
          return AllowedMethods.Discover;
        case "AMER":
        case "AMEX":
        case "AMERICANEXPRESS":
        case "AMERICAN EXPRESS":
          return AllowedMethods.AmericanExpress;
        case "DINERS":
        case "DINERS CLUB":
          return AllowedMethods.Diners;
        case "JBC":
        case "JCB":
        case "JCB CARD":
          return AllowedMethods.JCB;
        default:
          return AllowedMethods.None;
      }
    }
  }
}
