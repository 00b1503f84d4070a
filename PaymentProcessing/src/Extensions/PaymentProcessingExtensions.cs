/*
 * Extension methods that turn payment-processor results, database rows and short code strings into
 * this program's models and enums, and back again. The IsSettled overloads and the IsChargeback,
 * IsRejected, IsSettledRefund and IsLateRejection checks read response codes and types by
 * ProcessorType. Most of them throw QualelixEftException when given a processor they do not
 * handle. The converters map one-letter or word codes to DetailType, PayeeType, TransactionStatus
 * and ProcessorType. Others copy an AchTransaction into a Transaction, merge ProcessResult
 * problems, and build connection strings. No method keeps state, so they can be called in any
 * order.
 */
using PaymentProcessing.AutoProcesses;
using SearchSettledTransactionResult = PaymentProcessing.Forte.Contracts.SearchSettledTransactionResult;
using PaymentProcessing.Models;
using PaymentProcessing.Models.Deposits;
using PaymentProcessing.Models.Miscellaneous;
using PaymentProcessing.Models.Payments;
using PaymentProcessing.Models.Processors;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using PaymentProcessing.Processors;
using PaymentProcessing.Processors.Exceptions;
using PaymentProcessing.Utility;

namespace PaymentProcessing.Extensions {
    public static class PaymentProcessingExtensions {

        /// <summary>
        /// Blank or null input gives "". A two-digit year is widened into the current century
        /// ("31" gives "2031" in the 2000s); a four-digit year stays. Input that is not a number
        /// throws from Convert.ToInt16.
        /// </summary>
        public static string ToFourDigitYear(this string twoDigitYear)
        {
            if (IsNullOrEmpty(twoDigitYear)) return "";
            var year = Convert.ToInt16(twoDigitYear);
            // Integer division drops the last two digits of the current year, so adding a value
            // below 100 lands in the current century. Values of 100 and above, such as "1999", are
            // returned as parsed.
            return (year < 100 ? DateTime.Today.Year / 100 * 100 + year : year).ToString();
        }

        /// <summary>
        /// This can be called on a null string: an extension method receives the null as its
        /// argument, so no exception is thrown at the call site.
        /// </summary>
        public static bool IsNullOrEmpty(this string current)
        {
            return string.IsNullOrEmpty(current);
        }

        /// <summary>
        /// The type defaults to Forte. Card ("cc") results count as settled only with no settle
        /// response code and some settle type. Other methods need a response code starting with
        /// "s", ignoring case, plus a settle type. IntegraPay, and any value not listed, returns
        /// false.
        /// </summary>
        public static Boolean IsSettled(this SearchSettledTransactionResult result, ProcessorType type = ProcessorType.Forte) {
            switch (type) {
                case ProcessorType.Forte:
                    Boolean settled;
                    if (result.method.Equals("cc", StringComparison.CurrentCultureIgnoreCase)) {
                        settled = (result.settle_response_code == null) &&
                              (result.settle_type != null);

                    } else {
                        settled = (result.settle_response_code.StartsWith("s", StringComparison.CurrentCultureIgnoreCase))
                            && (result.settle_type != null);

                    }
                    return settled;

                case ProcessorType.IntegraPay:
                    break;
            }
            return false;
        }

        /// <summary>
        /// The type defaults to IntegraPay, which reaches the throwing default branch, so callers
        /// must pass Forte explicitly. A table without a TransactionStatusName column gives false.
        /// </summary>
        public static Boolean IsSettled(this DataRow row, ProcessorType type = ProcessorType.IntegraPay) {
            switch (type) {
                case ProcessorType.Forte:
                    if (row.Table.Columns.Contains("TransactionStatusName")) {
                        return row["TransactionStatusName"].ToString().Equals("settled", StringComparison.CurrentCultureIgnoreCase);
                    }
                    break;

                default:
                    throw new QualelixEftException("Usage: You need to implement a switch for this.");
            }

            return false;
        }

        public static Boolean IsSettled(this AchTransaction transaction, ProcessorType type) {
            // Both sides are upper-cased, so "settled", "Settled" and "SETTLED" all match the
            // Settled enum name.
            return transaction.TransStatus.ToUpper() == TransactionStatus.Settled.ToString().ToUpper();
        }

        /// <summary>
        /// Flag fields become true only for an exact, case-sensitive "Y", so "y" or null gives
        /// false. Nulls become "" or PaymentProcessingConstants.NullDate, and BatchOrLive falls
        /// back to "L". TraceNumber and TransactionReference both take the ACH
        /// TransactionReference. TypeUIAM goes through ToDetailType, which throws on a null or
        /// unknown code.
        /// </summary>
        public static Transaction ToTransaction(this AchTransaction transaction, IPaymentInfo paymentInfo = null, TransactionResponse response = null) {
            return new Transaction {
                Amount = transaction.InvoiceAmount,
                AuditUser = transaction.UserCode ?? "",
                AuthorizationCode = transaction.AuthorizationCode ?? "",
                AvsResponse = "",
                BatchCode = transaction.BatchCode ?? "",
                BatchOrLive = transaction.BatchOrLive ?? "L",
                BillingAddrInfo = new BillingAddress(),
                Category = transaction.CategoryCode ?? "",
                CheckNumber = transaction.CheckNumber ?? "",
                CustomerNumber = transaction.CustomerNumber ?? "",
                Description = transaction.Description,
                HoldDate = transaction.HoldDate ?? PaymentProcessingConstants.NullDate,
                Id = transaction.AchId,
                Inactive = transaction.Inactive == "Y",
                InvoiceNumber = transaction.InvoiceNumber?.ToIntOrZero() ?? 0,
                IsCredit = transaction.IsCredit == "Y",
                IsSale = transaction.IsSale,
                JobNumber = transaction.JobNumber ?? "",
                MerchantId = transaction.MerchantId,
                MiscellaneousAccount = transaction.MiscAccountCode,
                PaymentInfo = paymentInfo,
                Posted = transaction.Posted == "Y",
                ReadyToPost = transaction.ReadyToPost == "Y",
                Response = response,
                SubmittedDate = transaction.SubmittedDate ?? PaymentProcessingConstants.NullDate,
                Submitted = transaction.Submitted == "Y",
                TransactionReference = transaction.TransactionReference,
                TraceNumber = transaction.TransactionReference,
                TypeUIAM = transaction.TypeUAIM.ToDetailType(),
                UserCode = transaction.UserCode,
                VoidReason = transaction.VoidReason,
                Voided = transaction.Voided == "Y",
            };
        }

        internal static IList<TransactionResult> ToTransactionResults(this IList<IntegraPayTransactionSearchResult> results) {
            // The names cross over: the result's TransactionId takes the search Reference, and
            // ReferenceId takes the search TransactionId. A null SubStatusCode becomes "".
            var list = results.Select(x => new TransactionResult() {
                Amount = x.Amount,
                TransactionId = x.Reference,
                ReferenceId = x.TransactionId,
                ResponseCode = x.StatusCode,
                SubStatusCode = x.SubStatusCode ?? "",
                ResultDate = x.Time,
                Message = x.StatusDescription
            });

            // ToList runs the projection once, so callers get a fixed list rather than a query
            // that is re-evaluated on each enumeration.
            return list.ToList();
        }

        public static Boolean IsSettled(this TransactionResult result, ProcessorType type) {
            switch (type) {
                case ProcessorType.Forte:
                    if (result.Method == PaymentType.Check) {
                        // A Forte check is settled when it has no response code and its type is
                        // "deposit". For any other method, a code such as "S01" passes the "s"
                        // prefix test as long as the type is not null.
                        return (result.ResponseCode == null) && (result.ResponseType.Equals("deposit", StringComparison.CurrentCultureIgnoreCase));
                    } else {
                        return (result.ResponseCode.StartsWith("s", StringComparison.CurrentCultureIgnoreCase))
                            && (result.ResponseType != null);
                    }
                   
                case ProcessorType.IntegraPay:
                    // IntegraPay needs the whole code to be "s", ignoring case, so "S01" would not
                    // count here.
                    return (result.ResponseCode.Equals("s", StringComparison.CurrentCultureIgnoreCase));

                default:
                    throw new QualelixEftException("Unknown Processor");
            }
        }

        public static Boolean IsChargeback(this TransactionResult result, ProcessorType type) {
            switch (type) {
                case ProcessorType.Forte:
                    // Forte reports a chargeback as code "c00" with type "withdrawal". Either
                    // value on its own gives false.
                    if (result.ResponseCode.Equals("c00", StringComparison.CurrentCultureIgnoreCase)
                        && (result.ResponseType.Equals("withdrawal", StringComparison.CurrentCultureIgnoreCase)))
                        return true;
                    return false;

                case ProcessorType.IntegraPay:
                    throw new InvalidOperationException("Not valid for IntegraPay");

                default:
                    throw new QualelixEftException("Unknown Processor");
            }
        }

        public static Boolean IsRejected(this TransactionResult result, ProcessorType type) {
            switch (type) {
                case ProcessorType.Forte:
                    // Forte rejects are found by response type, while IntegraPay rejects are found
                    // by response code "r".
                    return (result.ResponseType.Equals("reject", StringComparison.CurrentCultureIgnoreCase));
                    
                case ProcessorType.IntegraPay:
                    return (result.ResponseCode.Equals("r", StringComparison.CurrentCultureIgnoreCase));

                default:
                    throw new QualelixEftException("Unknown Processor");
            }
        }

        public static Boolean IsSettledRefund(this TransactionResult result, ProcessorType type) {
            switch (type) {
                case ProcessorType.Forte:
                    // A Forte check refund has no response code and a "withdrawal" type. Other
                    // methods need a response code starting with "s" and a "withdrawal" type too,
                    // so a settled sale ("deposit") is no settled refund.
                    if (result.Method == PaymentType.Check) {
                        return result.ResponseCode == null && result.ResponseType.ToLower() == "withdrawal";
                    }
                    return (result.ResponseCode.StartsWith("s", StringComparison.CurrentCultureIgnoreCase))
                        && string.Equals(result.ResponseType, "withdrawal", StringComparison.CurrentCultureIgnoreCase);

                case ProcessorType.IntegraPay:
                    // An IntegraPay refund is code "rf". This is a separate whole-string match, so
                    // IsRejected's "r" does not also catch it.
                    return result.ResponseCode.Equals("rf", StringComparison.CurrentCultureIgnoreCase);
                   
                default:
                    throw new QualelixEftException("Unknown Processor");
            }
        }

        public static Boolean IsLateRejection(this TransactionResult result, ProcessorType type) {
            switch (type) {
                case ProcessorType.Forte:
                    throw new QualelixEftException("This method does not apply to Forte.");

                case ProcessorType.IntegraPay:
                    // The match is on the whole string, so a settled late rejection ("ls") is not
                    // counted here. IsLateRejectionSettled handles it.
                    return (result.ResponseCode.Equals("l", StringComparison.CurrentCultureIgnoreCase));
                   
                default:
                    throw new QualelixEftException("Unknown Processor");
            }
        }

        public static Boolean IsLateRejectionSettled(this TransactionResult result, ProcessorType type) {
            switch (type) {
                case ProcessorType.Forte:
                    throw new QualelixEftException("This method does not apply to Forte.");

                case ProcessorType.IntegraPay:
                    return (result.ResponseCode.Equals("ls", StringComparison.CurrentCultureIgnoreCase));

                default:
                    throw new QualelixEftException("Unknown Processor");
            }
        }

        public static Boolean IsEqual(this String statusString, TransactionStatus status) {
            // Upper-casing with the invariant culture keeps the comparison from depending on the
            // machine's culture settings.
            return statusString.ToUpper(CultureInfo.InvariantCulture) == status.ToString().ToUpper(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Input is upper-cased with the current culture and matched to an enum name, so
        /// "previouslyFunded" gives PreviouslyFunded. Unknown text returns None instead of
        /// throwing, but a null string throws on ToUpper.
        /// </summary>
        public static TransactionStatus ToTransactionStatus(this String status) {
            switch (status.ToUpper()) {
                case "ORPHANED":
                    return TransactionStatus.Orphaned;

                case "READY":
                    return TransactionStatus.Ready;

                case "APPROVED":
                    return TransactionStatus.Approved;

                case "SETTLED":
                    return TransactionStatus.Settled;

                case "REFUNDED":
                    return TransactionStatus.Refunded;

                case "VOIDED":
                    return TransactionStatus.Voided;

                case "REJECTED":
                    return TransactionStatus.Rejected;

                case "PREVIOUSLYFUNDED":
                    return TransactionStatus.PreviouslyFunded;
            }

            return TransactionStatus.None;
        }

        /// <summary>
        /// This is the inverse of ToDetailChar, e.g. "u" gives UnappliedCash, which ToDetailChar
        /// turns back into "U". Unlike ToDetailChar, which returns null for other values, this
        /// throws on null or unknown input.
        /// </summary>
        public static DetailType ToDetailType(this String s) {
            if (s == null) throw new QualelixEftException("Usage: Passed a null string to extension method.");

            switch (s.ToUpper()) {
                case "U":
                    return DetailType.UnappliedCash;

                case "A":
                    return DetailType.AdvancedDeposit;

                case "I":
                    return DetailType.Invoice;

                case "M":
                    return DetailType.Miscellaneous;
            }

            throw new QualelixEftException("Usage: Passed an unknown type code to extension method.");
        }

        public static string ToDetailChar(this DetailType t)
        {
            switch (t)
            {
                case DetailType.UnappliedCash : return "U";
                case DetailType.AdvancedDeposit : return "A";
                case DetailType.Invoice : return "I";
                case DetailType.Miscellaneous : return "M";
                default: return null;
            }
        }

        /// <summary>
        /// One-letter payee codes are matched ignoring case. Null or any other letter throws
        /// QualelixEftException rather than picking a default.
        /// </summary>
        public static PayeeType ToPayeeType(this string s) {
            if (s == null) throw new QualelixEftException("Usage: Passed a null string to extension method.");

            switch(s.ToUpper()) {
                case "C":
                    return PayeeType.Customer;

                case  "E":
                    return PayeeType.Employee;

                case "V":
                    return PayeeType.Vendor;
               
                case "O":
                    return PayeeType.Other;                    
            }

            throw new QualelixEftException("Usage: Passed an unknown type code to extension method.");
        }

        public static PaymentProcessing.Processors.ProcessorType ToProcessorType(this String s) {
            // The name is matched ignoring case, e.g. "forte" or "IntegraPay". A null string
            // throws NullReferenceException from ToUpper before the switch.
            switch (s.ToUpper()) {
                case "FORTE":
                    return ProcessorType.Forte;

                case "INTEGRAPAY":
                    return ProcessorType.IntegraPay;
            }
            throw new QualelixEftException("Usage: Unknown Processor");
        }
       
        /// <summary>
        /// Adds all of the problems from a source to a target process result and indicates whether the process
        /// was complete based on whether the source was complete.
        /// </summary>
        /// <param name="target">The process result that will get the problems and completed flag.</param>
        /// <param name="source">The process result that contains the problems and completion flag.</param>
        public static void CompositeProcessProblems(this ProcessResult target, ProcessResult source)
        {
            // If either result is null, nothing is merged and no exception is raised.
            if (target == null || source == null) return;
            foreach (var problem in source.Problems)
            {
                target.AddProblem(problem, false);
            }

            // If source was incomplete then so is target.
            if (!source.Completed) target.Completed = false;
        }

        /// <summary>
        /// The server and database names are put into the text as given, followed by fixed uid, pwd
        /// and Application Name settings.
        /// </summary>
        public static string ToConnectionString(this DatabaseInfo info) {
            return "server=" + info.ServerName 
				+ "; database=" + info.DatabaseName
                + "; uid=YOUR_DB_USER; pwd=YOUR_DB_PASSWORD; Application Name=Contoso Remittance";
        }

		/// <summary>
		/// Removes the processor's prefix from the transaction reference.
		/// </summary>
	    public static string TrimProcessorTransactionReference(this string t, ProcessorType type) {
		    switch (type) {
				// For Forte, the first four characters are dropped, so a 12-character reference
				// gives its last 8. A string shorter than four characters makes Substring throw
				// ArgumentOutOfRangeException.
				case ProcessorType.Forte : return t.Substring(4);
				case ProcessorType.IntegraPay : return t;
		    }
		    // IntegraPay and any unlisted processor get the reference back unchanged.
		    return t;
	    }
    	public static string ToTransactionResponseType(this string responseString, ProcessorType type) {
							switch (type) {
								case ProcessorType.Forte:
									// Forte always maps to an empty response type, whatever text
									// it is given.
									return "";

								case ProcessorType.IntegraPay:
									// IntegraPay "cleared" maps to "A" and "rejected" maps to "R",
									// ignoring case. Any other text breaks out and returns "".
									switch (responseString.ToLower()) {
										case "cleared": return "A";
										case "rejected": return "R";
									}
									break;
							}

							return "";

						}


    }
}
