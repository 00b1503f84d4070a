using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using MelneRex.DalroNia;
using PaymentProcessing.IntegraPay.Contracts;
using PaymentProcessing.IntegraPay.IntegraPayService;
using PaymentProcessing.IntegraPay.Properties;
using PaymentProcessing.Processors;
using PaymentProcessing.Processors.Exceptions;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace PaymentProcessing.IntegraPay
{
    /// <summary>
    /// IntegraPay gateway. A pay method is stored as a payer of its own, so the payer's unique id is
    /// the pay method token. Payers, stored details, searches and status acknowledgements go through
    /// the PayLink SOAP service (endpoint from the IntegraPayService.IPayLinkService client config);
    /// charges go through the REST service of the asynchronous processor.
    /// </summary>
    public class IntegraPayProcessor : PaymentProcessor
    {
        private const string AUDIT_USER = "QualelixEFT";
        private const string SETTLED = "S";

        public override string ProcessorName => "IntegraPay";

        public override bool ProcessesBanks => true;
        public override bool ProcessesCreditCards => true;
        public override bool TokenizesBanks => true;
        public override bool TokenizesCreditCards => true;
        public override bool SupportsWebCardCapture => true;
        public override bool SupportsAsynchronousProcessor => true;

        public override bool ValidateProcessorInfo()
        {
            return !string.IsNullOrEmpty(ProcessorInfo?.Login) && !string.IsNullOrEmpty(ProcessorInfo?.SecureKey);
        }

        public override WebCapturePayMethod GetPayMethodCapture()
        {
            return new IntegraPayPayMethodCapture(this);
        }

        public override AsynchronousProcessor GetAsynchronousProcessor()
        {
            return new IntegraPayAsynchronousProcessor(ProcessorInfo, UseTestServer);
        }

        /// <summary>
        /// Registers a payer under the given id, with the billing address as its contact details.
        /// </summary>
        internal void AddPayer(Guid payerId, IBillingAddress address)
        {
            _PayLink(c => c.PayerSave(ProcessorInfo.Login, ProcessorInfo.SecureKey, payerId.ToString(), address?.CustomerNumber,
                address?.LastName ?? address?.CompanyName, address?.FirstName, null, address?.StreetLine1, address?.StreetLine2,
                address?.Locality, address?.Region, address?.PostalCode, address?.CountryCode, address?.Email, address?.Phone,
                null, null, null, null, null, null, null, null, AUDIT_USER));
        }

        /// <summary>
        /// Creates a payer for the account and saves the card or bank details on it. The new payer id
        /// is the token, and it is also written back to info.Token.
        /// </summary>
        public override TokenizeResult TokenizeAccount(IPaymentInfo info)
        {
            var result = new TokenizeResult();
            try
            {
                var payerId = Guid.NewGuid();
                AddPayer(payerId, new BillingAddress { LastName = info.AccountName, StreetLine1 = info.Address, PostalCode = info.PostalCode, CustomerNumber = info.CustomerNumber });

                // Encrypted numbers are decrypted with today's day code, as for every processor.
                string number = info.IsAccountNumberEncrypted ? info.GetAccountNumber(DateTime.Today.GetQualelixDayCode()) : info.GetAccountNumber();
                bool card = info.IsCreditCard;
                _PayLink(c =>
                {
                    c.PayerSavePaymentMethod(ProcessorInfo.Login, ProcessorInfo.SecureKey, payerId.ToString(), card ? "CC" : "DD",
                        card ? null : info.RoutingNumber, card ? null : number, card ? null : info.AccountName, card ? null : info.SavingsOrChecking,
                        card ? number : null, card ? _Expiry(info.ExpirationMonth, info.ExpirationYear) : null, card ? info.AccountName : null, AUDIT_USER);
                    return true;
                });

                info.Token = payerId.ToString();
                result.Paymethod_Token = info.Token;
                result.IsSuccess = true;
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.Message = string.Format(Resources.ExceptionMessage, ex.Message);
                result.Exception = ex;
            }
            return result;
        }

        /// <summary>
        /// Runs the sale through the asynchronous (REST) processor and waits for it. Errors that
        /// escape it (login, unsupported action) become an unknown "X" result.
        /// </summary>
        public override TransactionResult ProcessTransaction(IProcessorTransaction trans)
        {
            try
            {
                using (var processor = GetAsynchronousProcessor())
                {
                    return Task.Run(() => processor.ProcessTransactionAsync(trans)).Result;
                }
            }
            catch (AggregateException ex)
            {
                var e = ex.InnerException ?? ex;
                return new TransactionResult { ResponseType = "X", ResponseCode = "R99", Message = string.Format(Resources.ExceptionMessage, e.Message), Exception = e };
            }
        }

        /// <summary>
        /// Charges a card at once. Only sales are offered by the gateway's immediate card call.
        /// </summary>
        public override TransactionResult LiveCreditCardTransaction(ITransactionInfo trans)
        {
            if (!trans.IsSale)
                throw new NotSupportedException("Only sales are available for this processor type.");

            string transactionId = trans.AchId.ToString(), resultId = null, description = null, receiptId = null, settlementDate = null;
            int rejectionTypeId = 0;
            _PayLink(c =>
            {
                c.ImmediateCreditCardTransaction(ProcessorInfo.Login, ProcessorInfo.SecureKey, trans.CustomerNumber, transactionId, null,
                    trans.CardNumber, _Expiry(trans.CardExpirationMonth, trans.CardExpirationYear), trans.CardSecurityCode, trans.CardName,
                    (long)Math.Round(trans.Amount * 100), AUDIT_USER, ref resultId, ref rejectionTypeId, ref description, ref receiptId, ref settlementDate);
                return true;
            });

            return ToTransactionResult(new response { resultID = resultId, resultRejectionTypeID = rejectionTypeId, resultDescription = description, resultBankReceiptID = receiptId, resultBankSettlementDate = settlementDate }, transactionId);
        }

        /// <summary>
        /// Asks the gateway for the status of one transaction. A transaction the gateway does not
        /// know gives ReferenceId "0".
        /// </summary>
        public override TransactionResult SearchTransactionsById(string id, string traceNumber = "")
        {
            try
            {
                string xml = _PayLink(c => c.TransactionStatus(ProcessorInfo.Login, ProcessorInfo.SecureKey, id, traceNumber, null));
                return ToTransactionResult(SerializationHelper.Deserialize<response>(xml), id);
            }
            catch (FaultException<TransactionNotFoundFault>)
            {
                return new TransactionResult { ReferenceId = "0" };
            }
        }

        public override DataSet SearchTransactions(DateTime transStartTime, DateTime transEndTime)
        {
            return _Search(null, null, transStartTime, transEndTime);
        }

        public override IList<TransactionResult> SearchTransactionsByStatus(string status, DateTime? start = null, DateTime? end = null)
        {
            return _ToResults(_Search(null, status, start, end));
        }

        public override DataSet SearchSettledTransactions(DateTime settledTransStartTime, DateTime settledTransEndTime)
        {
            return _Search(null, SETTLED, settledTransStartTime, settledTransEndTime);
        }

        public override IList<TransactionResult> GetSettledTransactions(DateTime? startDate, DateTime? endDate)
        {
            var found = _Search(null, SETTLED, startDate, endDate);
            if (found == null)
                throw new QualelixEftException(string.Format(Resources.ExceptionMessageNullSettledTransactions, $"{startDate:d} - {endDate:d}"));
            return _ToResults(found);
        }

        public override TransactionResult GetSettledTransaction(string transactionRef)
        {
            return GetSettledTransactions(transactionRef).FirstOrDefault();
        }

        public override IList<TransactionResult> GetSettledTransactions(string transactionRef)
        {
            return _ToResults(_Search(transactionRef, SETTLED, null, null));
        }

        /// <summary>
        /// Marks a status change as received so the gateway stops reporting it. False when the
        /// gateway does not know the transaction.
        /// </summary>
        public override bool SetTransactionStatusUpdateAsReceived(string transactionId, string transactionStatus)
        {
            try
            {
                _PayLink(c => { c.SetNewStatusUpdateAsReceived(ProcessorInfo.Login, ProcessorInfo.SecureKey, transactionId, transactionStatus); return true; });
                return true;
            }
            catch (FaultException<TransactionNotFoundFault>)
            {
                return false;
            }
        }

        public override IList<Dispute> GetDisputesByTransaction(string transactionID)
        {
            throw new NotSupportedException("Disputes are not available for this processor type.");
        }

        public override IList<FundingResult> GetFundings(DateTime? startDate, DateTime? endDate)
        {
            throw new NotSupportedException("Fundings are not available for this processor type.");
        }

        public override IList<TransactionResult> GetFundingSettlements(string fundingId)
        {
            throw new NotSupportedException("Fundings are not available for this processor type.");
        }

        /// <summary>
        /// Gateway status S is approved (and settled at once), F is a decline (R) and R is mapped to
        /// U, with the rejection type as the response code; any other status is unknown (X), as in
        /// the asynchronous processor.
        /// </summary>
        internal static TransactionResult ToTransactionResult(response r, string transactionId)
        {
            var result = new TransactionResult { TransactionId = transactionId ?? "", ReferenceId = transactionId ?? "", AuthCode = r.resultBankReceiptID ?? "", Message = r.resultDescription ?? "", ResultDate = r.resultBankSettlementDate ?? "" };
            string rejection = r.resultRejectionTypeID.ToString();
            switch ((r.resultID ?? "").ToUpper())
            {
                case "S":
                    result.ResponseType = "A";
                    result.ResponseCode = "A01";
                    result.IsSuccess = true;
                    result.ImmediateSettlement = true;
                    break;
                case "F":
                    result.ResponseType = "R";
                    result.ResponseCode = rejection;
                    break;
                case "R":
                    result.ResponseType = "U";
                    result.ResponseCode = rejection;
                    break;
                default:
                    result.ResponseType = "X";
                    result.ResponseCode = (r.resultID ?? "X") + rejection;
                    break;
            }
            return result;
        }

        private DataSet _Search(string transactionId, string status, DateTime? from, DateTime? to)
        {
            return _PayLink(c => c.TransactionSearch(ProcessorInfo.Login, ProcessorInfo.SecureKey, transactionId, null, null, null, null,
                from?.ToString("yyyy-MM-dd"), to?.ToString("yyyy-MM-dd"), null, null, null, null, null, status, null, null, null, null, null, null, AUDIT_USER));
        }

        /// <summary>
        /// Search rows keep the gateway's own status in ResponseCode (S, R, RF, L, LS...), as the
        /// settlement rules read it.
        /// </summary>
        private static IList<TransactionResult> _ToResults(DataSet found)
        {
            if (found == null || found.Tables.Count == 0)
                return new List<TransactionResult>();

            return found.Tables[0].Rows.Cast<DataRow>().Select(row => new TransactionResult
            {
                TransactionId = row["transactionID"].ToString(),
                ReferenceId = row["transactionReceiptID"].ToString(),
                ResponseCode = row["transactionStatus"].ToString(),
                SubStatusCode = row["rejectionTypeID"].ToString(),
                Message = row["transactionDescription"].ToString(),
                ResultDate = row["transactionDate"].ToString(),
                Amount = row["transactionAmount"] as decimal? ?? 0
            }).ToList();
        }

        /// <summary>
        /// Expiry as yyyyMM, the form the vault reports it in: month "3" and year "27" give "202703".
        /// </summary>
        private static string _Expiry(string month, string year)
        {
            return (year.Length == 2 ? "20" + year : year) + month.PadLeft(2, '0');
        }

        private static T _PayLink<T>(Func<IPayLinkService, T> call)
        {
            var client = new PayLinkServiceClient();
            try
            {
                T result = call(client);
                client.Close();
                return result;
            }
            catch
            {
                client.Abort();
                throw;
            }
        }
    }
}
