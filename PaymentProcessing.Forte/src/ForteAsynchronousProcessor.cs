/*
 * Sends single Forte transactions through a ForteService built on demand from ProcessorInfo.
 * ProcessTransactionAsync maps the caller's transaction and payment info onto a Forte Transaction,
 * chooses card or echeck details, posts it, and copies the response into a TransactionResult.
 * Every service instance shares the one HttpClient owned by this processor, which Dispose
 * releases. After that, _GetService refuses further work. Settlement lookups are not supported
 * here.
 */
using System;
using System.Threading.Tasks;
using PaymentProcessing.Forte.Contracts;
using PaymentProcessing.Forte.Extensions;
using PaymentProcessing.Forte.Service;
using PaymentProcessing.Processors;
using PaymentProcessing.Processors.Logging;

namespace PaymentProcessing.Forte {
  /// <summary>
  /// Asynchronous processor for Forte.
  /// </summary>
  public sealed class ForteAsynchronousProcessor : AsynchronousProcessor {
    /// <summary>
    /// Forte http client reference.
    /// </summary>
    private System.Net.Http.HttpClient _httpClient;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="info">Processor information.</param>
    /// <param name="useTestServer">True if using test servers.</param>
    /// <param name="seftLogger">SEFT Logger reference.</param>
    /// <param name="merchOptions">Merchant options string.</param>
    internal ForteAsynchronousProcessor(ProcessorInfo info, bool useTestServer, SEFTLogger seftLogger, string merchOptions)
      : base(info, useTestServer, seftLogger, merchOptions) {
      // This client is created once per processor and passed to every service instance. It is
      // owned here and released only in Dispose.
      _httpClient = new System.Net.Http.HttpClient();
    }

    /// <summary>
    /// Contains the processor name.
    /// </summary>
    /// <returns>Returns a string containing the processor name.</returns>
    public override string ProcessorName { get { return "Forte Web Services, Asynchronous"; } }

    /// <summary>This method is not available for this processor type.</summary>
    public override Task<SettlementSearchResults> GetSettlments(DateTime fromDate, DateTime thruDate, int pageIndex = 0, int pageSize = 50) {
      throw new NotSupportedException("Settlements are not available for this processor type.");
    }

    /// <summary>
    /// Processes a transaction asynchronously.
    /// </summary>
    /// <param name="trans">Transaction to be processed.</param>
    /// <returns>Result.</returns>
    public override async Task<TransactionResult> ProcessTransactionAsync(IProcessorTransaction trans) {
      // Both objects are created before the try so the catch block can still fill in and return
      // tres when mapping or the call fails.
      TransactionResult tres = new TransactionResult(); Transaction t = new Transaction();
      try {
        var pi = trans.PaymentInfo;
        t.action = trans.Action;

        t.recurring_indicator = trans.IsRecurring;
        t.authorization_amount = Convert.ToDouble(trans.AuthorizationAmount);
        t.reference_id = trans.ReferenceId;

        t.paymethod_token = pi.Token.AppendPrefix("mth_");

        if (!string.IsNullOrWhiteSpace(ProcessorInfo.Branch))
          t.Branch = ProcessorInfo.Branch;

        if (pi.IsCreditCard)
        {
          // Credit actions send no card block, only the pay method token, amounts and billing
          // name. Other actions also send the card type, expiry and security code.
          if (t.action != ForteActions.Credit)
          {
            t.card = new Card()
            {
              card_type = CardCodes.NormalizeCardType(pi.CardType),
              name_on_card = pi.AccountName,
              expire_month = pi.ExpirationMonth,
              expire_year = ForteProcessor.NormalizeYear(pi.ExpirationYear),
              card_verification_value = pi.SecurityCode,
              customer_accounting_code = pi.CustomerNumber
            };
          }

          // For cards the billing name comes from the transaction's billing address rather than
          // from the payment info.
          t.billing_address = new Address() { first_name = trans.BillingAddrInfo.FirstName, last_name = trans.BillingAddrInfo.LastName };
        }
        else
        {
          if (t.action != ForteActions.Credit)
          {
            t.echeck = new Echeck()
            {
              account_type = pi.SavingsOrChecking == "C" ? "checking" : "savings",
              account_holder = pi.AccountName,
              routing_number = pi.RoutingNumber,
              sec_code = trans.IsCommercial ? "CCD" : "PPD"
            };
          }

          // For echecks the account name fills both the first and the last name fields.
          t.billing_address = new Address() { first_name = pi.AccountName, last_name = pi.AccountName };
        }

        // The call is made synchronously. With no await in this method, the whole exchange
        // finishes before the returned task completes.
        Transaction r = _GetService().CreateTransaction(t);

        // A missing transaction id is stored as an empty string rather than null.
        tres.TransactionId = string.IsNullOrEmpty(r.transaction_id) ? string.Empty : r.transaction_id.TrimTransactionId();
        tres.ResponseType = r.response?.response_type?.ToUpper();
        tres.ResponseCode = r.response?.response_code;
        tres.AuthCode = r.response?.authorization_code;
        tres.Message = r.response?.response_desc;
        // Success requires the upper-cased response type to equal "A". When the response or its
        // type is null, ResponseType stays null and IsSuccess is false.
        tres.IsSuccess = tres.ResponseType == "A";
      }
      catch (Exception x) {
        // Exceptions whose message starts with "ForteService." are not logged again here. Any
        // other exception, including one with a null message, is written to SEFTLogger.
        if (!(x.Message?.StartsWith("ForteService.") ?? false))
          SEFTLogger.Write("ForteAsynchronousProcessor:ProcessTransactionAsync", true, x);

        // On any exception the result uses response type "X", an empty response code, the
        // exception message and the exception itself.
        tres.ResponseType = "X"; tres.ResponseCode = string.Empty;

        tres.IsSuccess = false;
        tres.Message = x.Message;
        tres.Exception = x;
      }
      return tres;
    }

    /// <summary>
    /// Releases the shared HttpClient once and nulls it, so a repeated Dispose call skips it, then
    /// lets the base class finish.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing) {
        if (_httpClient != null) {
          _httpClient.Dispose();
          _httpClient = null;
        }
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// Gets us a service reference.
    /// </summary>
    /// <returns>Service reference</returns>
    private ForteService _GetService() {
      // If we're disposed object...
      if (Disposed)
        throw new ObjectDisposedException("ForteProcessor");

      // The test-server flag picks ForteTestService over ForteService. Both receive the same
      // credentials from ProcessorInfo, with MerchantId used as the location id and Login as the
      // API access id.
      if (UseTestServer)
        return new ForteTestService(_httpClient, SEFTLogger, MerchOptions)
        {
          OrganizationId = ProcessorInfo.OrganizationId,
          LocationId = ProcessorInfo.MerchantId,
          ApiAccessId = ProcessorInfo.Login,
          ApiSecureKey = ProcessorInfo.SecureKey,
          UseTestServer = UseTestServer
        };

      return new ForteService(_httpClient, SEFTLogger, MerchOptions) {
        OrganizationId = ProcessorInfo.OrganizationId,
        LocationId = ProcessorInfo.MerchantId,
        ApiAccessId = ProcessorInfo.Login,
        ApiSecureKey = ProcessorInfo.SecureKey,
        UseTestServer = UseTestServer
      };
    }
  }
}
