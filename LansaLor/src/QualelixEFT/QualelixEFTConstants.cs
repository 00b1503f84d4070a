/*
 * Holds the payment processor names and the user-facing captions and messages for checking routing
 * numbers and updating the routing numbers file. The IntegraPay variants say BSB where the default
 * wording says routing number.
 */
namespace LansaLor.QualelixEFT {
    public static class QualelixEFTConstants {
        public const string IntegraPay = "INTEGRAPAY";
        public const string Forte = "FORTE";
        public const string InvalidRoutingNumberCaptionIntegraPay = "BSB Number Validation";
        /// <summary>
        /// The doubled backslashes keep literal backslash-n character pairs in this text rather
        /// than line breaks.
        /// </summary>
        public const string InvalidRoutingNumberIntegraPayNewBank = "The BSB number you entered could not be validated.Please double-check the number.You should also try to update your BSB numbers file.\\nIf this problem persists, please contact your system administrator.\\n\\nDo you still want to save the bank information?";
        public const string RoutingNumbersFileCaptionIntegraPay = "BSB Numbers File";
        /// <summary>
        /// Ends with a space so that a date can be appended straight after it.
        /// </summary>
        public const string RoutingNumbersFileDateIntegraPay = "Date of BSB numbers file: ";
        /// <summary>
        /// Only IntegraPay has its own button caption; this is the shared fallback.
        /// </summary>
        public const string RoutingNumbersFileUpdateButtonDefault = "Update Routing Numbers";
        public const string RoutingNumbersFileUpdateButtonIntegraPay = "Update BSB Numbers";
        public const string RoutingNumbersFileUpdateResultFailAuthority = "Failed to retrieve a new file from the authority. If this message persists, please notify your system administrator.";
        public const string RoutingNumbersFileUpdateResultFailUnknown = "An unknown failure occurred. If this problem persists, please contact your system administrator. (A Logger.txt file on your desktop could help diagnose this issue.)";
        public const string RoutingNumbersFileUpdateResultNotAvailable = "You have the most recent file available.";
        public const string RoutingNumbersFileUpdateResultSuccessfulIntegraPay = "The BSB numbers file has been updated.";
        public const string RoutingNumbersFileUpdateResultUnsupported = "The button is not supported by the current payment processor, and should have been removed by the negligent developer. Apologies.";
        public const string RoutingNumbersFileUpdateResultUserCancel = "You make me sad.";
    }
}
