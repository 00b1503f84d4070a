/*
 * Connects the shared payment-processor base class to a hosted payment gateway. It covers
 * tokenizing cards and bank accounts, sales, voids, refunds and captures, settlement and funding
 * reports, disputes and documents, and customers and addresses. Most operations follow one path:
 * build a request contract from the caller's data, get a fresh service object from _GetService,
 * call it, and map the reply back into the base class's result types. Tokens and ids are kept
 * locally without their gateway prefixes ("mth_", "cst_", "trn_", "add_") and gain them only when
 * sent. Failures are mostly caught here and returned as failed results or nulls, though the
 * dispute, document-list and settlement-range methods rethrow. ProcessorInfo must be set before
 * any call, and nothing may be called after Dispose.
 */
using Newtonsoft.Json;
using PaymentProcessing.Forte.Contracts;
using PaymentProcessing.Forte.Extensions;
using PaymentProcessing.Forte.Service;
using PaymentProcessing.Processors;
using PaymentProcessing.Processors.Exceptions;
using PaymentProcessing.Processors.Extensions;
using PaymentProcessing.Processors.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;


namespace PaymentProcessing.Forte
{
	public sealed class ForteProcessor : PaymentProcessor
	{
		/// <summary>
		/// Debug trace log for request and response details. Only the tokenize and customer paths
		/// write to it. Exceptions worth keeping go to _seftLogger instead.
		/// </summary>
		private readonly DebugLogger _logger = new DebugLogger();
		/// <summary>
		/// Built once from the constructor's connection string. It is shared by every service
		/// object _GetService creates and by the capture and asynchronous processor objects, so all
		/// of them write to the same log.
		/// </summary>
		private readonly SEFTLogger _seftLogger;

		/// <summary>
		/// Fixed display name. It does not depend on ProcessorInfo or the test-server flag.
		/// </summary>
		public override string ProcessorName
		{
			get { return "Forte Web Services"; }
		}

		/// <summary>
		/// This flag and each of the following capability flags, through
		/// SupportsAsynchronousProcessor, is a constant true. Changing one changes only what this
		/// class reports, not which overrides exist.
		/// </summary>
		public override bool ProcessesCreditCards
		{
			get { return true; }
		}

		public override bool ProcessesBanks
		{
			get { return true; }
		}

		public override bool TokenizesBanks
		{
			get { return true; }
		}

		public override bool TokenizesCreditCards
		{
			get { return true; }
		}

		public override bool CanVoidTransactions
		{
			get { return true; }
		}

		public override bool CanRefundBanks
		{
			get { return true; }
		}

		public override bool CanRefundCreditcards
		{
			get { return true; }
		}

		public override bool CanDeleteBanks
		{
			get { return true; }
		}

		public override bool CanDeleteCreditCards
		{
			get { return true; }
		}

		public override bool SupportsCardUpdateService
		{
			get { return true; }
		}

		public override bool CanGetCardInfo
		{
			get { return true; }
		}

		public override bool SupportsWebCardCapture
		{
			get { return true; }
		}

		public override bool SupportsWebBankCapture
		{
			get { return true; }
		}

		public override bool CanGetPaymentInfo
		{
			get { return true; }
		}

		public override bool SupportsDisputeReview
		{
			get { return true; }
		}

		public override bool SupportsDisputeUpload
		{
			get { return true; }
		}

		public override bool SupportsCustomer
		{
			get { return true; }
		}

		public override bool SupportsAsynchronousProcessor
		{
			get { return true; }
		}

		/// <summary>
		/// One client shared by every service object built in _GetService, so connections are
		/// reused across calls. Dispose nulls it, which is why _GetService checks Disposed before
		/// handing it out.
		/// </summary>
		private HttpClient _httpClient = new HttpClient();


		/// <summary>
		/// Only the logger is set up here. Credentials, test mode and options come later through
		/// the base class's ProcessorInfo and UseTestServer, which _GetService reads on each call.
		/// </summary>
		public ForteProcessor(string connectionString)
		{
			_seftLogger = new SEFTLogger(connectionString);
		}


		/// <summary>
		/// The client is released only on an explicit dispose, not from a finalizer. Setting it to
		/// null makes a second Dispose skip it. The base class is called last, so its own cleanup
		/// runs after the client is gone.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && _httpClient != null)
			{
				_httpClient.Dispose();
				_httpClient = null;
			}

			base.Dispose(disposing);
		}


		/// <summary>
		/// Creates a stored payment method from card or bank details and returns the new token
		/// without its prefix. On success the bare token is also written back into info.Token, so
		/// the caller's object changes. When no token comes back, the result reports failure with
		/// the gateway's description.
		/// </summary>
		public override TokenizeResult TokenizeAccount(IPaymentInfo info)
		{
			TokenizeResult result = new TokenizeResult();

			// Without processor settings the method returns a new result with no message, and it
			// logs nothing and sends no request.
			if(ProcessorInfo == null)
				return result;

			// Declared outside the try so the catch block can add the gateway's response fields to
			// the debug log when the failure happens after the call.
			Contracts.PaymentMethod response = null;

			try
			{
				Contracts.PaymentMethod p = new Contracts.PaymentMethod();

				// Only payment info that also carries a customer token is linked to a customer. A
				// blank customer token is logged to the debug log and the method goes on, creating
				// a payment method with no customer.
				ICustomerPaymentInfo ci = info as ICustomerPaymentInfo;
				if(ci != null)
				{
					if(ci.CustomerToken.IsNullOrEmpty())
					{
						_logger.Write(
							"ForteProcessor.TokenizeAccount: CustomerToken is empty");
					}
					else
					{
						p.customer_token = ci.CustomerToken.AppendPrefix("cst_");
					}
				}


				if(info.IsCreditCard)
				{
					p.card = new Contracts.Card
					{
						card_type = CardCodes.NormalizeCardType(info.CardType),
						name_on_card = info.AccountName,
						expire_month = info.ExpirationMonth,
						expire_year = NormalizeYear(info.ExpirationYear),
						card_verification_value = info.SecurityCode,
						customer_accounting_code = info.CustomerNumber,
					};
					// When the stored number is flagged as encrypted, the day code from the
					// private day-code helper is passed to GetAccountNumber. Otherwise the plain
					// overload is used. The same rule is repeated for bank accounts below.
					p.card.account_number = info.IsAccountNumberEncrypted ? info.GetAccountNumber(GetQualelixDayCode()) : info.GetAccountNumber();
				}
				else
				{
					// "C" in any letter case selects checking, and any other value selects
					// savings. A null SavingsOrChecking throws at ToUpper and ends in the catch.
					// Commercial accounts use the CCD entry class and consumer accounts use PPD.
					p.echeck = new Contracts.Echeck
					{
						account_type = info.SavingsOrChecking.ToUpper() == "C" ? "checking" : "savings",
						account_holder = info.AccountName,
						routing_number = info.RoutingNumber,
						sec_code = info.IsCommercial ? "CCD" : "PPD"
					};
					p.echeck.account_number = info.IsAccountNumberEncrypted ? info.GetAccountNumber(GetQualelixDayCode()) : info.GetAccountNumber();
				}

				// Passing an existing token sends it, with its prefix, along with the account details
				// in the create request.
				if(!string.IsNullOrWhiteSpace(info.Token))
				{
					p.paymethod_token = info.Token.AppendPrefix("mth_");
				}

				response = _GetService().CreatePayMethod(p);

				// Success is decided only by whether a payment-method token came back. The
				// response code is not checked, so a reply that carries a token counts as success.
				if(string.IsNullOrWhiteSpace(response.paymethod_token))
				{
					result.IsSuccess = false;
				}
				else
				{
					result.IsSuccess = true;
					info.Token = response.paymethod_token.RemovePrefix("mth_");
					result.Paymethod_Token = info.Token;
				}
				result.Message = response.response.response_desc;
			}
			catch(Exception ex)
			{
				// Exceptions whose message starts with "ForteService." are not written to
				// _seftLogger. All others are logged with the error flag set. The same filter is
				// repeated in most methods below, and each failure is still turned into the
				// method's failed result.
				if(!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:TokenizeAccount",
						true, ex);
				}

				result.IsSuccess = false;
				result.Message = ex.Message;
				result.Exception = ex;
				string msg = "ForteProcessor:TokenizeAccount: ";
				// The response fields are added only if the call returned and its reply had a
				// response block. Otherwise the message is just the method prefix.
				if(response != null)
				{
					if(response.response != null)
					{
						msg += " response_desc: '" + response.response.response_desc + "'"
							+ "  response_code: '" + response.response.response_code + "'"
							+ "  preauth_result: '" + response.response.preauth_result + "'"
							+ "  preauth_desc: '" + response.response.preauth_desc + "'"
							+ "  avs_result: '" + response.response.avs_result + "'";
					}
				}
				_logger.Write(ex, msg);
			}

			return result;
		}


		/// <summary>
		/// Runs a sale-style transaction against a stored payment method, using the caller's
		/// action, such as sale, authorize or credit. A failure is reported in the result with
		/// ResponseType "X", never thrown.
		/// </summary>
		public override TransactionResult ProcessTransaction(IProcessorTransaction trans)
		{
			TransactionResult result = new TransactionResult();

			Contracts.Transaction transx = new Contracts.Transaction();

			Contracts.Transaction response = null;

			try
			{
				var pm = trans.PaymentInfo;

				transx.action = trans.Action;
				transx.recurring_indicator = trans.IsRecurring;
				// The gateway contract holds amounts as double, so the decimal amount is converted
				// here. A value like 12.34m becomes the double 12.34.
				transx.authorization_amount = Convert.ToDouble(trans.AuthorizationAmount);
				transx.reference_id = trans.ReferenceId;
				// The stored token gets its "mth_" prefix back. A null token leaves
				// paymethod_token null instead of throwing.
				transx.paymethod_token = pm.Token?.AppendPrefix("mth_");
				transx.sales_tax_amount = trans.TaxAmount;
				transx.order_number = trans.OrderNumber;
				// Branch is sent only when it is set, so a blank branch does not override anything
				// on the gateway side.
				if(!string.IsNullOrWhiteSpace(ProcessorInfo.Branch))
				{
					transx.Branch = ProcessorInfo.Branch;
				}

				if(pm.IsCreditCard)
				{
					// A "credit" sends no card block, so the gateway must rely on the token alone.
					// Other actions resend the card details, with a procurement-card flag set
					// whenever a procurement code is present.
					if(transx.action != "credit")
					{
						transx.card = new Contracts.Card
						{
							card_type = CardCodes.NormalizeCardType(pm.CardType),
							name_on_card = pm.AccountName,
							expire_month = pm.ExpirationMonth,
							expire_year = NormalizeYear(pm.ExpirationYear),
							card_verification_value = pm.SecurityCode,
							customer_accounting_code = trans.ProcurementCode,
							procurement_card = !string.IsNullOrEmpty(trans.ProcurementCode)
						};
					}
					// Only first and last name are sent from the billing address. A null
					// BillingAddrInfo throws here and ends in the catch.
					transx.billing_address = new Contracts.Address
					{
						first_name = trans.BillingAddrInfo.FirstName,
						last_name = trans.BillingAddrInfo.LastName
					};
				}
				else
				{
					// This comparison is exact, so only an upper-case "C" selects checking. The
					// account holder's name fills both name fields of the billing address below.
					transx.echeck = new Contracts.Echeck
					{
						account_type = pm.SavingsOrChecking == "C" ? "checking" : "savings",
						account_holder = pm.AccountName,
						routing_number = pm.RoutingNumber,
						sec_code = trans.IsCommercial ? "CCD" : "PPD"
					};
					transx.billing_address = new Contracts.Address
					{
						first_name = pm.AccountName,
						last_name = pm.AccountName
					};
				}

				response = _GetService().CreateTransaction(transx);

				// An empty id maps to an empty string. A non-empty id is passed through
				// TrimTransactionId before being stored.
				result.TransactionId = string.IsNullOrEmpty(response.transaction_id) ? string.Empty : response.transaction_id.TrimTransactionId();
				// The response type is upper-cased before the approval test. A reply of "a"
				// therefore counts as approved, while a missing response block leaves ResponseType
				// null and IsSuccess false.
				result.ResponseType = response.response?.response_type?.ToUpper();
				result.ResponseCode = response.response?.response_code;
				result.AuthCode = response.response?.authorization_code;
				result.Message = response.response?.response_desc;
				result.IsSuccess = result.ResponseType == "A";
				// The whole reply is serialized so callers keep the raw gateway data alongside the
				// mapped fields.
				result.ResultObjectJson = JsonConvert.SerializeObject(response);
			}
			catch(Exception ex)
			{
				if(!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:ProcessTransaction",
						true, ex);
				}

				// "X" marks a failure on this side, as opposed to a gateway decline. If the call
				// itself threw, response is still null and ResultObjectJson holds the JSON literal
				// null.
				result.ResponseType = "X";
				result.ResponseCode = "";
				result.IsSuccess = false;
				result.Message = ex.Message;
				result.Exception = ex;
				result.ResultObjectJson = JsonConvert.SerializeObject(response);
			}

			return result;
		}

		/// <summary>
		/// Voids by the transaction's trace number and authorization code. Any amount on the
		/// transaction is not used.
		/// </summary>
		public override TransactionResult VoidTransaction(IProcessorTransaction trans)
		{
			return VoidTransaction(trans.TraceNumber, trans.AuthorizationCode);
		}


		/// <summary>
		/// Sends a void for the transaction id, with its "trn_" prefix added back. Here
		/// response_type is compared as returned, not upper-cased, so only "A" counts. A reply
		/// without a response block throws into the catch and comes back as "X".
		/// </summary>
		public override TransactionResult VoidTransaction(string traceNumber,
			string authorizationCode)
		{
			TransactionResult result = new TransactionResult();

			Contracts.Transaction response = null;

			try
			{
				Contracts.Transaction transx = new Contracts.Transaction
				{
					action = "void",
					transaction_id = traceNumber?.AppendPrefix("trn_"),
					authorization_code = authorizationCode,
				};

				response = _GetService().VoidTransaction(transx);

				result.ResponseType = response.response.response_type;
				result.ResponseCode = response.response.response_code;
				result.Message = response.response.response_desc;
				result.IsSuccess = response.response.response_type == "A";
				result.ResultObjectJson = JsonConvert.SerializeObject(response);
			}
			catch(Exception ex)
			{
				if(!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:VoidTransaction",
						true, ex);
				}

				result.ResponseType = "X";
				result.IsSuccess = false;
				result.Message = ex.Message;
				result.Exception = ex;
				result.ResultObjectJson = JsonConvert.SerializeObject(response);
			}
			return result;
		}

		/// <summary>
		/// Full refund: the original authorization amount is sent as the amount to reverse.
		/// </summary>
		public override TransactionResult RefundTransaction(IProcessorTransaction trans)
		{
			return RefundTransaction(trans.TraceNumber, trans.AuthorizationCode, trans.AuthorizationAmount);
		}

		/// <summary>
		/// Partial refund: the caller's amount replaces the original authorization amount.
		/// </summary>
		public override TransactionResult RefundTransaction(IProcessorTransaction trans, decimal refundAmount)
		{
			return RefundTransaction(trans.TraceNumber, trans.AuthorizationCode, refundAmount);
		}

		/// <summary>
		/// A refund is sent as a "reverse" action that names the original transaction, through the
		/// ordinary create-transaction call rather than the void call. The result's TransactionId
		/// is the id of the new reversal, not of the original.
		/// </summary>
		public TransactionResult RefundTransaction(string traceNumber,
			string authorizationCode, decimal refundAmount)
		{
			TransactionResult result = new TransactionResult();

			Contracts.Transaction response = null;

			try
			{
				Contracts.Transaction transx = new Contracts.Transaction
				{
					action = "reverse",
					original_transaction_id = traceNumber?.AppendPrefix("trn_"),
					authorization_amount = Convert.ToDouble(refundAmount),
					authorization_code = authorizationCode,
				};

				response = _GetService().CreateTransaction(transx);

				result.TransactionId = string.IsNullOrEmpty(response.transaction_id) ? string.Empty : response.transaction_id.TrimTransactionId();
				result.ResponseType = response.response?.response_type?.ToUpper();
				result.ResponseCode = response.response?.response_code;
				result.AuthCode = response.response?.authorization_code;
				result.Message = response.response?.response_desc;
				result.IsSuccess = result.ResponseType == "A";
				result.ResultObjectJson = JsonConvert.SerializeObject(response);
			}
			catch(Exception ex)
			{
				if(!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:RefundTransaction",
						true, ex);
				}
				result.ResponseType = "X";
				result.ResponseCode = "";
				result.IsSuccess = false;
				result.Message = ex.Message;
				result.Exception = ex;
				result.ResultObjectJson = JsonConvert.SerializeObject(response);
			}
			return result;
		}

		/// <summary>
		/// Captures an earlier authorization by its trace number. The result's TransactionId comes
		/// from original_transaction_id in the reply, so it points back at the authorization being
		/// captured.
		/// </summary>
		public override TransactionResult CaptureTransaction(IProcessorTransaction trans)
		{
			TransactionResult result = new TransactionResult();
			Contracts.Transaction response = null;

			try
			{
				Contracts.Transaction transx = new Contracts.Transaction
				{
					action = "capture",
					transaction_id = trans.TraceNumber?.AppendPrefix("trn_"),
					authorization_code = trans.AuthorizationCode,
				};

				response = _GetService().CaptureTransaction(transx);

				result.TransactionId = string.IsNullOrEmpty(response.original_transaction_id) ? string.Empty : response.original_transaction_id.TrimTransactionId();
				result.ResponseType = response.response?.response_type?.ToUpper();
				result.ResponseCode = response.response?.response_code;
				result.AuthCode = response.response?.authorization_code;
				result.Message = response.response?.response_desc;
				result.IsSuccess = result.ResponseType == "A";
				result.ResultObjectJson = JsonConvert.SerializeObject(response);
			}
			catch(Exception ex)
			{
				if(!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:CaptureTransaction",
						true, ex);
				}

				result.ResponseType = "X";
				result.ResponseCode = "";
				result.IsSuccess = false;
				result.Message = ex.Message;
				result.Exception = ex;
				result.ResultObjectJson = JsonConvert.SerializeObject(response);
			}
			return result;
		}


		/// <summary>
		/// Argument checks throw before any request. The only remote step is turning off
		/// card-updater updates for card tokens, and bank tokens cause no call at all. Failures are
		/// logged without the prefix filter, emailed through TryEmailError and then swallowed.
		/// </summary>
		public override void DeletePaymentInfo(IPaymentInfo info)
		{
			if(info == null)
			{
				throw new ArgumentNullException(nameof(info));
			}
			if(string.IsNullOrWhiteSpace(info.Token))
			{
				throw new ArgumentOutOfRangeException(nameof(info), "token not valid.");
			}

			try
			{
				if(info.IsCreditCard)
				{
					_GetService().SupressUpdater(info.Token?.AppendPrefix("mth_"));
				}
			}
			catch(Exception ex)
			{
				_seftLogger.Write("ForteProcessor:DeletePaymentInfo",
					true, ex);
				QualelixEftExceptions.TryEmailError(ex, "", false);
			}
		}

		/// <summary>
		/// Looks up a stored payment method and maps it to customer payment info with bare tokens.
		/// A blank token or any exception gives null. A null reply gives an object with no fields
		/// filled in.
		/// </summary>
		public override ICustomerPaymentInfo GetPaymethodByToken(
			string paymethodToken)
		{
			TokenizedCustomerPaymentInfo pm = new TokenizedCustomerPaymentInfo();

			if(string.IsNullOrWhiteSpace(paymethodToken))
			{
				_seftLogger.Write("ForteProcessor:GetPaymethodByToken - Empty paymethod token supplied.",
					true);
				return null;
			}

			try
			{
				paymethodToken = paymethodToken.AppendPrefix("mth_");

				Contracts.PaymentMethod response = _GetService().FetchPayMethod(paymethodToken);
				if(response != null)
				{
					pm.CustomerNumber = response.customer_id;
					pm.CustomerToken = response.customer_token?.RemovePrefix("cst_");
					pm.Token = response.paymethod_token?.RemovePrefix("mth_");
					if(response.card != null)
					{
						pm.PaymentType = PaymentType.CreditCard;
						pm.CardType = response.card.card_type;
						pm.AccountName = response.card.name_on_card;
						// Only the last four characters of the masked number are kept; for example
						// "************1111" gives "1111". A missing masked number gives an empty
						// string.
						pm.LastFourDigits = !string.IsNullOrEmpty(response.card.masked_account_number)
							? response.card.masked_account_number.Right(4) : string.Empty;
						pm.ExpirationMonth = response.card.expire_month;
						pm.ExpirationYear = response.card.expire_year;
					}
					else if(response.echeck != null)
					{
						pm.PaymentType = PaymentType.Check;
						pm.AccountName = response.echeck.account_holder;
						pm.RoutingNumber = response.echeck.routing_number;
						// The account type is matched to "checking" ignoring case, and anything
						// else becomes savings. A null account_type throws here, and the catch
						// then returns null.
						pm.AccountType = response.echeck.account_type.Equals("checking", StringComparison.InvariantCultureIgnoreCase) ? BankAccountType.Checking : BankAccountType.Savings;
						// Prefers the gateway's own last-four field, then the last four of the
						// full account number, then an empty string.
						pm.LastFourDigits = !string.IsNullOrEmpty(response.echeck.last_4_account_number) ? response.echeck.last_4_account_number : (!string.IsNullOrEmpty(response.echeck.account_number) ? response.echeck.account_number.Right(4) : string.Empty);
					}
				}
			}
			catch(Exception ex)
			{
				if(!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write(
						"ForteProcessor:GetPaymethodByToken",
						true, ex);
				}

				return null;
			}

			return pm;
		}

		/// <summary>
		/// Reads a card's updater status. Problems are reported in the result rather than thrown:
		/// UpdateCode becomes "error" with a description. A missing or unparseable au_updated_date
		/// throws at DateTime.Parse and also ends as "error", replacing the card fields already
		/// filled.
		/// </summary>
		public override UpdatedCardInfo GetCardInfo(string token)
		{
			UpdatedCardInfo result = new UpdatedCardInfo();
			try
			{
				Contracts.PaymentMethod response = _GetService().FetchPayMethod(token?.AppendPrefix("mth_"));
				if(response != null)
				{
					Contracts.Card card = response.card;
					if(card != null)
					{
						result.CardType = card.card_type;
						result.AccountName = card.name_on_card;
						result.LastFourDigits = !string.IsNullOrEmpty(card.masked_account_number) ? card.masked_account_number.Right(4) : string.Empty;
						result.ExpirationMonth = card.expire_month;
						result.ExpirationYear = card.expire_year;
						result.UpdateCode = card.au_code;
						result.UpdateDescription = card.au_description;
						result.Updated = DateTime.Parse(card.au_updated_date);
					}
					else
					{
						result.UpdateCode = "error";
						result.UpdateDescription = "Payment method is not a card.";
					}
				}
				else
				{
					result.UpdateCode = "error";
					result.UpdateDescription = "Payment method not found.";
				}
			}
			catch(Exception ex)
			{
				_seftLogger.Write("ForteProcessor:GetCardInfo ("
					+ token + ")", true, ex);
				result.UpdateCode = "error";
				result.UpdateDescription = ex.Message;
			}
			return result;
		}


		/// <summary>
		/// Builds a ForteClient from the same credentials instead of going through _GetService, so
		/// the disposal check and the test-service switch there do not apply here. The test flag is
		/// passed as a property. The method throws the processor's exception type rather than
		/// returning null.
		/// </summary>
		public override IPaymentInfo GetPaymentInfo(string token)
		{
			TokenizedPaymentInfo pm = new TokenizedPaymentInfo();
			try
			{
				ForteClient _forte = new ForteClient(_seftLogger, ProcessorInfo.Options)
				{
					OrganizationId = ProcessorInfo.OrganizationId,
					LocationId = ProcessorInfo.MerchantId,
					ApiAccessId = ProcessorInfo.Login,
					ApiSecureKey = ProcessorInfo.SecureKey,
					UseTestServer = UseTestServer,
				};

				var response = _forte.FetchPayMethod(token?.AppendPrefix("mth_"));
				if(response != null)
				{
					var card = response.card;
					var echeck = response.echeck;
					if(card != null)
					{
						pm.PaymentType = PaymentType.CreditCard;
						pm.CardType = card.card_type;
						pm.AccountName = card.name_on_card;
						pm.LastFourDigits = !string.IsNullOrEmpty(card.masked_account_number) ? card.masked_account_number.Right(4) : string.Empty;
						pm.ExpirationMonth = card.expire_month;
						pm.ExpirationYear = card.expire_year;
					}
					else if(echeck != null)
					{
						pm.PaymentType = PaymentType.Check;
						pm.AccountName = response.echeck.account_holder;
						pm.RoutingNumber = response.echeck.routing_number;
						// Unlike GetPaymethodByToken, the last four digits here come only from the
						// full account number.
						pm.AccountType = response.echeck.account_type.ToLower() == "checking" ? BankAccountType.Checking : BankAccountType.Savings;
						pm.LastFourDigits = !string.IsNullOrEmpty(echeck.account_number) ? echeck.account_number.Right(4) : string.Empty;
					}
					else
					{
						throw new QualelixEftException("Invalid payment method.");
					}
				}
				else
				{
					throw new QualelixEftException("Invalid payment method.");
				}
			}
			catch(QualelixEftException)
			{
				// The processor's own "Invalid payment method." exceptions are rethrown unchanged
				// and unlogged. This catch must stay before the general one, or those exceptions
				// would be logged and wrapped a second time.
				throw;
			}
			catch(Exception ex)
			{
				_seftLogger.Write("ForteProcessor:GetPaymentInfo",
					true, ex);
				throw new QualelixEftException("Failed to get payment method.", ex);
			}
			return pm;
		}

		/// <summary>
		/// Each call returns a new capture object built from the current settings and the shared
		/// logger.
		/// </summary>
		public override WebCapturePayMethod GetPayMethodCapture()
		{
			return new FortePayMethodCapture(ProcessorInfo, UseTestServer, _seftLogger, ProcessorInfo.Options);
		}

		/// <summary>
		/// As with the capture object, a new asynchronous processor is built on each call with the
		/// current settings.
		/// </summary>
		public override AsynchronousProcessor GetAsynchronousProcessor()
		{
			return new ForteAsynchronousProcessor(ProcessorInfo, UseTestServer, _seftLogger, ProcessorInfo.Options);
		}

		/// <summary>
		/// All four credentials must be non-empty for the settings to be valid. A null
		/// ProcessorInfo makes each ?. test yield null, so it returns false instead of throwing.
		/// </summary>
		public override bool ValidateProcessorInfo()
		{
			if (string.IsNullOrEmpty(ProcessorInfo?.Login) ||
				string.IsNullOrEmpty(ProcessorInfo?.SecureKey) ||
				string.IsNullOrEmpty(ProcessorInfo?.MerchantId) ||
				string.IsNullOrEmpty(ProcessorInfo?.OrganizationId))
				return false;
			return true;
		}

		/// <summary>
		/// Squares the whole days elapsed since a fixed date, formats the result with invariant
		/// culture and drops its first four characters. DateTime.Today has no time part, so the
		/// code changes once a day. For example, a square of 400000000 would give "00000".
		/// </summary>
		private static string GetQualelixDayCode()
		{
			var today = DateTime.Today;

			var qualelixDate = new DateTime(1963, 12, 3);
			var dayCode = Math.Pow(today.Subtract(qualelixDate).TotalDays, 2);
			return dayCode.ToString(System.Globalization.CultureInfo.InvariantCulture).Substring(4);
		}

		/// <summary>
		/// Returns matching transactions as a DataSet with one table. Null means no processor
		/// settings, no results list, or a failure. The dates are sent to minute precision in the
		/// "yyyy-MM-ddTHH:mm" form, so seconds are dropped.
		/// </summary>
		public override DataSet SearchTransactions(DateTime transStartTime,
			DateTime transEndTime)
		{
			if(ProcessorInfo == null)
				return null;

			try
			{
				Contracts.SearchTransactionsResponse response =
					_GetService().SearchTransactions
					(transStartTime.ToString("yyyy-MM-ddTHH:mm"),
					transEndTime.ToString("yyyy-MM-ddTHH:mm"));

				if(response?.results == null)
					return null;

				return new DataSet
				{
					Tables =
					{
						response.results.ToDataTable()
					}
				};
			}
			catch(Exception ex)
			{
				if(!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:SearchTransactions",
						true, ex);
				}
			}

			return null;
		}


		/// <summary>
		/// Null means no settings, a missing date, no results list, or a failure. An empty list
		/// means the gateway answered with zero matches. The gateway status goes into ResponseCode,
		/// and Method stays None because the search data has no payment type.
		/// </summary>
		public override IList<TransactionResult> SearchTransactionsByStatus(string status,
			DateTime? transStartTime = null, DateTime? transEndTime = null)
		{
			if(ProcessorInfo == null)
				return null;
			if(!transStartTime.HasValue || !transEndTime.HasValue)
				return null;

			try
			{
				Contracts.SearchTransactionsResponse response =
					_GetService().SearchTransactionsByStatus
					(status,
					transStartTime.Value.ToString("yyyy-MM-ddTHH:mm"),
					transEndTime.Value.ToString("yyyy-MM-ddTHH:mm"));

				if(response?.results == null)
					return null;
				if(response.results.Count == 0)
					return new List<TransactionResult>();
				return response.results.AsEnumerable().Select(r =>
						 new TransactionResult
						 {
							 Method = PaymentType.None,
							 TransactionId = r.transaction_id,
							 ReferenceId = r.reference_id,
							 Action = r.action,
							 ResponseCode = r.status,
							 ResultDate = r.received_date,
							 Amount = r.authorization_amount,
							 ResultObjectJson = JsonConvert.SerializeObject(r)
						 }).ToList();
			}
			catch(Exception ex)
			{
				if(!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:SearchTransactionsByStatus",
						true, ex);
				}
			}

			return null;
		}

		/// <summary>
		/// Never returns null. A reference_id of "-1" marks a failure and "0" marks not found, and
		/// status explains which case happened. A hit is accepted only when response_desc equals
		/// "Get Successful." ignoring case.
		/// </summary>
		private SearchTransactionResult SearchTransaction(string achId)
		{
			if(ProcessorInfo == null)
				return new SearchTransactionResult
				{
					reference_id = "-1",
					transaction_id = string.Empty,
					status = "Method: SearchTransaction, ProcessorInfo is null."
				};

			try
			{
				var response =
					_GetService().SearchTransactions
					(achId);

				if (response == null)
					return new SearchTransactionResult
					{
						reference_id = "-1",
						transaction_id = string.Empty,
						status = "Method: SearchTransaction, Response is null."
					};
				if (response.response == null)
					return new SearchTransactionResult
					{
						reference_id = "-1",
						transaction_id = string.Empty,
						status = "Method: SearchTransaction, call response is null."
					};
				if (string.IsNullOrEmpty(response.response.response_desc) || !response.response.response_desc.Equals("Get Successful.", StringComparison.CurrentCultureIgnoreCase))
					return new SearchTransactionResult
					{
						reference_id = "-1",
						transaction_id = string.Empty,
						status = "Method: SearchTransaction, call response indicates failure: "
						+ (string.IsNullOrEmpty(response.response.response_desc) ? "<empty>" : response.response.response_desc)
					};
				if (response.results == null)
					return new SearchTransactionResult
					{
						reference_id = "-1",
						transaction_id = string.Empty,
						status = "Method: SearchTransaction, response results are null."
					};
				if (response.results.Count == 0)
					return new SearchTransactionResult
					{
						reference_id = "0",
						transaction_id = string.Empty,
						status = "Method: SearchTransaction, ACH ID = " + achId + " returned zero results."
					};

				// The first result whose reference_id matches the ACH id exactly is taken. A
				// non-empty list with no exact match is reported as "0", which lets
				// SearchTransactionsById fall back to the trace number.
				var searchTransactionResult = response.results
					.FirstOrDefault(x => x.reference_id == achId);
				if (searchTransactionResult == null)
				{
					return new SearchTransactionResult
					{
						reference_id = "0",
						transaction_id = string.Empty,
						status = $"Method: SearchTransaction, ACH ID = {achId} returned {response.results.Count} result(s), but none matched the ACH ID exactly."
					};
				}

				return searchTransactionResult;
			}
			catch(Exception ex)
			{
				if(!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:SearchTransaction",
						true, ex);
				}
			}

			return new SearchTransactionResult
			{
				reference_id = "-1",
				transaction_id = string.Empty,
				status = "Method: SearchTransaction, Exception encountered."
			};
		}

		/// <summary>
		/// Uses the same "-1" and "0" convention as SearchTransaction. Contains is used rather than
		/// equality, so a returned id with extra leading text, such as a prefix, still matches the
		/// bare trace number.
		/// </summary>
		private SearchTransactionResult SearchTransactionsByTransId(string traceNumber)
		{
			if(ProcessorInfo == null)
				return new SearchTransactionResult
				{
					reference_id = "-1",
					transaction_id = string.Empty,
					status = "Method: SearchTransactionByTransId, ProcessorInfo is null."
				};

			try
			{
				var response =
					_GetService().SearchTransactionsByTransId
					(traceNumber);

				if(response == null)
					return new SearchTransactionResult
					{
						reference_id = "-1",
						transaction_id = string.Empty,
						status = "Method: SearchTransactionByTransId, Response is null."
					};
				if(string.IsNullOrEmpty(response.transaction_id)
					|| !response.transaction_id.Contains(traceNumber))
					return new SearchTransactionResult
					{
						reference_id = "0",
						transaction_id = string.Empty,
						status = "Method: SearchTransactionByTransId, transaction Id = " + traceNumber + " not found."
					};
				return response;
			}
			catch(Exception ex)
			{
				if(!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:SearchTransactionByTransId",
						true, ex);
				}
			}

			return new SearchTransactionResult
			{
				reference_id = "-1",
				transaction_id = string.Empty,
				status = "Method: SearchTransactionByTransId, Exception encountered."
			};
		}


		/// <summary>
		/// Searches by ACH id first and by trace number only when the first search reports "0" and
		/// a trace number was given. A "-1" failure does not fall back. Either way the sentinel or
		/// hit is mapped into one result whose Message carries the status text.
		/// </summary>
		public override TransactionResult SearchTransactionsById(string achId, string traceNumber = "")
		{
			try
			{
				var tranResult = SearchTransaction(achId);
				if (tranResult.reference_id == "0" && !string.IsNullOrEmpty(traceNumber))
				{
					tranResult = SearchTransactionsByTransId(traceNumber);
				}

				var results = new TransactionResult
				{
					ReferenceId = tranResult.reference_id,
					ResponseCode = tranResult.response?.response_code ?? "",
					ResponseType = GetResponseTypeFromSearchedTransaction(tranResult.response?.response_code),
					TransactionId = tranResult.transaction_id.TrimTransactionId(),
					Amount = tranResult.authorization_amount,
					Action = tranResult.action,
					AuthCode = tranResult.response?.authorization_code ?? "",
					ResultDate = tranResult.received_date,
					ResultObjectJson = JsonConvert.SerializeObject(tranResult),
					Message = tranResult.status,
					IsSuccess = GetResponseTypeFromSearchedTransaction(tranResult.response?.response_code) == "A"
				};

				return results;
			}
			catch (Exception ex)
			{
				_seftLogger.Write("ForteProcessor:SearchTransactionsById",
					true, ex);
				QualelixEftExceptions.TryEmailError(ex, "", false);
				return null;
			}
		}

		/// <summary>
		/// Takes the first character of the gateway's response code, so "A01" gives "A". A null or
		/// empty code gives an empty string and counts as not approved.
		/// </summary>
		private string GetResponseTypeFromSearchedTransaction(string forteResponseCode)
		{
			if (forteResponseCode.IsNullOrEmpty()) return string.Empty;
			return forteResponseCode[0].ToString(); 
		}

		/// <summary>
		/// Null settings or a null id give null. Errors are logged, emailed and rethrown, so
		/// callers see the original exception. LastUpdated must parse as a date or the whole list
		/// fails.
		/// </summary>
		public override IList<Dispute> GetDisputesByTransaction(string transactionID)
		{
			if(ProcessorInfo == null)
				return null;

			if(transactionID == null)
				return null;

			try
			{
				return _GetService().GetDisputesByTransaction(transactionID).Results.Select(r =>
						new Dispute
						{
							DisputeToken = r.DisputeId,
							TraceNumber = r.TransactionId,
							DisputeNumber = r.dispute_number,
							Reason = r.Reason.Code,
							Amount = r.DisputeAmount,
							LastUpdated = DateTime.Parse(r.LastUpdated),
							Status = DisputeCodes.ParseStatus(r.Status),
							ResultJson = JsonConvert.SerializeObject(r)
						}).ToList();
			}
			catch(Exception ex)
			{
				if(!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:GetDisputesByTransaction",
						true, ex);
				}
				QualelixEftExceptions.TryEmailError(ex, "", false);
				throw;
			}
		}


		/// <summary>
		/// Null settings or a missing date give null, and a reply without results gives an empty
		/// list. Any method other than "cc" maps to Check, and a missing settle amount becomes 0.
		/// Errors are emailed and rethrown.
		/// </summary>
		public override IList<TransactionResult> GetSettledTransactions(
			DateTime? startDate, DateTime? endDate)
		{
			if(ProcessorInfo == null)
				return null;
			if(!startDate.HasValue || !endDate.HasValue)
				return null;

			try
			{
				var response =
					_GetService().GetSettlements
					(startDate.Value.ToString("yyyy-MM-ddTHH:mm"),
						 endDate.Value.ToString("yyyy-MM-ddTHH:mm"));
				if(response?.Results == null)
					return new List<TransactionResult>();
				return response.Results.Select(r =>
						 new TransactionResult
						 {
							 Method = r.Method == "cc" ? PaymentType.CreditCard : PaymentType.Check,
							 ResultId = r.SettleId,
							 TransactionId = string.IsNullOrEmpty(r.TransactionId) ? string.Empty : r.TransactionId.TrimTransactionId(),
							 ReferenceId = r.ReferenceId,
							 Amount = r.SettleAmount.GetValueOrDefault(),
							 ResultDate = r.SettleDate,
							 ResponseCode = r.SettleResponseCode,
							 ResponseType = r.SettleType,
							 ResultObjectJson = JsonConvert.SerializeObject(r),
						 }).ToList();
			}
			catch(Exception ex)
			{
				if(!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:GetSettledTransactions",
						true, ex);
				}
				QualelixEftExceptions.TryEmailError(ex, "", false);
				throw;
			}
		}

		/// <summary>
		/// Returns the last settlement listed for the transaction, or null when there is none.
		/// Errors are logged, emailed and turned into null rather than rethrown.
		/// </summary>
		public override TransactionResult GetSettledTransaction(string transId)
		{
			if(ProcessorInfo == null)
				return null;

			try
			{
				var response =
					_GetService().GetSettlementByTransRef
					(transId);
				var count = response?.Results?.Count;
				if((response == null) || (response.Results == null) || (count == null) || (count == 0))
					return null;

				// The last entry is used: with three settlements, count is 3 and index 2 is read.
				var r = response.Results[(int)count - 1];

				return new TransactionResult
				{
					Method = r.Method == "cc" ? PaymentType.CreditCard : PaymentType.Check,
					ResultId = r.SettleId,
					TransactionId = string.IsNullOrEmpty(r.TransactionId) ? string.Empty : r.TransactionId.TrimTransactionId(),
					ReferenceId = r.ReferenceId,
					Amount = r.SettleAmount.GetValueOrDefault(),
					ResultDate = r.SettleDate,
					ResponseCode = r.SettleResponseCode,
					ResponseType = r.SettleType,
					ResultObjectJson = JsonConvert.SerializeObject(r),
				};
			}
			catch(Exception ex)
			{
				if(!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:GetSettledTransaction",
					  true, ex);
				}
				QualelixEftExceptions.TryEmailError(ex, "", false);
				return null;
			}
		}
		/// <summary>
		/// Returns every settlement for the transaction. Unlike the date-range overload, an empty
		/// or missing list gives null rather than an empty list, and errors give null.
		/// </summary>
		public override IList<TransactionResult> GetSettledTransactions(string transId)
		{
			if(ProcessorInfo == null)
				return null;

			try
			{
				var response =
					_GetService().GetSettlementByTransRef
					(transId);
				var count = response?.Results?.Count;
				if((response == null) || (response.Results == null) || (count == null) || (count == 0))
					return null;

				return response.Results.Select(r =>
						 new TransactionResult
						 {
							 Method = r.Method == "cc" ? PaymentType.CreditCard : PaymentType.Check,
							 ResultId = r.SettleId,
							 TransactionId = string.IsNullOrEmpty(r.TransactionId) ? string.Empty : r.TransactionId.TrimTransactionId(),
							 ReferenceId = r.ReferenceId,
							 Amount = r.SettleAmount.GetValueOrDefault(),
							 ResultDate = r.SettleDate,
							 ResponseCode = r.SettleResponseCode,
							 ResponseType = r.SettleType,
							 ResultObjectJson = JsonConvert.SerializeObject(r),
						 }).ToList();
			}
			catch(Exception ex)
			{
				if(!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:GetSettledTransactions",
					  true, ex);
				}
				QualelixEftExceptions.TryEmailError(ex, "", false);
				return null;
			}
		}

		/// <summary>
		/// Both dates are required, and a reply without results gives an empty list. Location and
		/// funding ids are trimmed only when present, and errors are emailed and give null.
		/// </summary>
		public override IList<FundingResult> GetFundings(DateTime? startDate,
			DateTime? endDate)
		{
			if(ProcessorInfo == null)
				return null;
			if(!startDate.HasValue || !endDate.HasValue)
				return null;

			try
			{
				var response =
					_GetService().GetFundings
					(startDate.Value.ToString("yyyy-MM-ddTHH:mm"),
					 endDate.Value.ToString("yyyy-MM-ddTHH:mm"));

				if(response?.Results == null)
					return new List<FundingResult>();
				return response.Results.Select(r =>
						 new FundingResult
						 {
							 MerchantId = string.IsNullOrEmpty(r.LocationId) ? string.Empty : r.LocationId.TrimLocationId(),
							 FundingId = string.IsNullOrEmpty(r.FundingId) ? string.Empty : r.FundingId.TrimFundingId(),
							 Status = r.Status,
							 EffectiveDate = r.EffectiveDate,
							 Amount = r.FundedAmount,
							 ResponseCode = r.ResponseCode,
							 ResultObjectJson = JsonConvert.SerializeObject(r),
						 }).ToList();
			}
			catch(Exception ex)
			{
				if(!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:GetFundings",
						true, ex);
				}
				QualelixEftExceptions.TryEmailError(ex, "", false);
				return null;
			}
		}

		/// <summary>
		/// Lists the settlements that make up one funding. The mapping is the same as for the
		/// settlement reports, and a failure gives null rather than throwing.
		/// </summary>
		public override IList<TransactionResult> GetFundingSettlements(string fundingId)
		{
			if(ProcessorInfo == null)
				return null;
			try
			{
				var response =
					_GetService().GetFundingSettlements(fundingId);
				if(response?.Results == null)
					return new List<TransactionResult>();
				return response.Results.Select(r =>
						 new TransactionResult
						 {
							 Method = r.Method == "cc" ? PaymentType.CreditCard : PaymentType.Check,
							 TransactionId = string.IsNullOrEmpty(r.TransactionId) ? string.Empty : r.TransactionId.TrimTransactionId(),
							 ResultId = r.SettleId,
							 ReferenceId = r.ReferenceId,
							 Amount = r.SettleAmount.GetValueOrDefault(),
							 ResultDate = r.SettleDate,
							 ResponseCode = r.SettleResponseCode,
							 ResponseType = r.SettleType,
							 ResultObjectJson = JsonConvert.SerializeObject(r),
						 }).ToList();
			}
			catch(Exception ex)
			{
				if(!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:GetFundingSettlements",
						true, ex);
				}
				QualelixEftExceptions.TryEmailError(ex, "", false);
				return null;
			}
		}

		public override bool SetTransactionStatusUpdateAsReceived(
			string transactionId, string transactionStatus)
		{
			// forte doesnt need to do anything with posted transactions
			return true;
		}


		/// <summary>
		/// Same shape as SearchTransactions but for settled transactions: one table, or null on
		/// missing settings, missing results or any failure.
		/// </summary>
		public override DataSet SearchSettledTransactions(
			DateTime settledTransStartTime, DateTime settledTransEndTime)
		{
			if(ProcessorInfo == null)
				return null;

			try
			{
				Contracts.SearchSettledTransactionsResponse response =
					_GetService().SearchSettledTransactions
					(settledTransStartTime.ToString("yyyy-MM-ddTHH:mm"),
					settledTransEndTime.ToString("yyyy-MM-ddTHH:mm"));

				if(response?.results == null)
					return null;

				return new DataSet
				{
					Tables =
					{
						response.results.ToDataTable()
					}
				};
			}
			catch (Exception ex)
			{
				if (!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:SearchSettledTransactions",
						true, ex);
				}
			}

			return null;
		}


		/// <summary>
		/// Charges card details passed in directly, with no stored token: a sale when IsSale is
		/// set, otherwise an authorization. The ACH id becomes the reference id. Unlike
		/// ProcessTransaction, only the reply's response block is serialized into ResultObjectJson.
		/// </summary>
		public override TransactionResult LiveCreditCardTransaction(ITransactionInfo trans)
		{
			TransactionResult result = new TransactionResult();

			Contracts.Transaction transx = new Contracts.Transaction();

			Contracts.Transaction response = null;

			try
			{
				transx.action = trans.IsSale ? "sale" : "authorize";
				transx.authorization_amount = Convert.ToDouble(trans.Amount);
				transx.reference_id = trans.AchId.ToString();
				transx.card = new Contracts.Card
				{
					card_type = CardCodes.NormalizeCardType(trans.CardType),
					name_on_card = trans.CardName,
					expire_month = trans.CardExpirationMonth,
					expire_year = NormalizeYear(trans.CardExpirationYear),
					card_verification_value = trans.CardSecurityCode,
					customer_accounting_code = trans.CustomerNumber,
					account_number = trans.CardNumber,
				};
				transx.billing_address = new Contracts.Address
				{
					first_name = trans.FirstName,
					last_name = trans.LastName
				};

				response = _GetService().CreateTransaction(transx);

				result.TransactionId = string.IsNullOrEmpty(response.transaction_id) ? string.Empty : response.transaction_id.TrimTransactionId();
				result.ResponseType = response.response?.response_type?.ToUpper();
				result.ResponseCode = response.response?.response_code;
				result.AuthCode = response.response?.authorization_code;
				result.Message = response.response?.response_desc;
				result.IsSuccess = result.ResponseType == "A";
				result.ResultObjectJson = JsonConvert.SerializeObject(response.response);
			}
			catch(Exception ex)
			{
				if(!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:LiveCreditCardTransaction",
						true, ex);
				}

				result.ResponseType = "X";
				result.ResponseCode = "";
				result.IsSuccess = false;
				result.Message = ex.Message;
				result.Exception = ex;
				result.ResultObjectJson = JsonConvert.SerializeObject(response?.response);
			}

			return result;
		}

		/// <summary>
		/// Collects cards changed by the card-updater service between the two dates and logs each
		/// one. An exception inside the loop, such as a missing card block or an unparseable date,
		/// stops it, and the cards already added are still returned.
		/// </summary>
		public override IList<UpdatedCardInfo> GetUpdatedCards(DateTime from,
			DateTime thru)
		{
			List<UpdatedCardInfo> results = new List<UpdatedCardInfo>();
			try
			{
				Contracts.ForteResult<Contracts.CardUpdateInfo>
					 cardUpdates = _GetService().CardUpdateService
					 (from, thru);
				if(cardUpdates.Results != null)
				{
					foreach(Contracts.CardUpdateInfo u in cardUpdates.Results)
					{
						var p = new UpdatedCardInfo
						{
							CustomerNumber = u.customer_id,
							Token = u.paymethod_token?.RemovePrefix("mth_"),
							ExpirationMonth = u.card.expire_month,
							ExpirationYear = u.card.expire_year,
							CardType = u.card.card_type,
							LastFourDigits = !string.IsNullOrEmpty(u.card.masked_account_number) ? u.card.masked_account_number.Right(4) : string.Empty,
							UpdateCode = u.card.au_code,
							UpdateDescription = u.card.au_description,
							Updated = DateTime.Parse(u.card.au_updated_date)
						};
						results.Add(p);

						_seftLogger.Write(
							$"GetUpdatedCards: {u}");
					}
				}
			}
			catch(Exception ex)
			{
				if(!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:GetUpdatedCards",
						true, ex);
				}
			}
			return results;
		}

		/// <summary>
		/// Turns off card-updater changes for one stored token. Every failure, including a null
		/// info, is logged and swallowed, so the caller cannot tell whether it worked.
		/// </summary>
		public override void InactivateUpdates(IPaymentInfo info)
		{
			try
			{
				_GetService().SupressUpdater(info.Token?.AppendPrefix("mth_"));
			}
			catch(Exception ex)
			{
				_seftLogger.Write("ForteProcessor:InactivateUpdates",
					true, ex);
			}
		}

		/// <summary>
		/// A null range or an unknown filter event throws before any request is made. The chosen
		/// range goes into one date field of the filter, whose ToString output is sent as the
		/// query. Errors are rethrown after logging.
		/// </summary>
		public override IList<IDispute> GetDisputes(FilterEvent filterEvent, DateRange filterRange)
		{
			if(filterRange == null)
				throw new ArgumentNullException(nameof(filterRange));

			List<IDispute> results = new List<IDispute>();

			var filter = new DisputeFilter
			{
				MerchantId = ProcessorInfo.MerchantId
			};

			switch(filterEvent)
			{
				case FilterEvent.ReceivedDate:
					filter.ReceivedDate = filterRange;
					break;
				case FilterEvent.DueDate:
					filter.DueDate = filterRange;
					break;
				case FilterEvent.LastUpdated:
					filter.LastUpdated = filterRange;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(filterEvent));
			}

			try
			{
				ForteResult<DisputeInfo> disputes = _GetService().GetDisputes(filter.ToString());
				if(disputes.Results != null)
				{
					foreach(var d in disputes.Results)
					{
						var dispute = new Dispute
						{
							Raw = d, // Current Processor implementation of IDispute
							MerchantId = ProcessorInfo.MerchantId,
							DisputeNumber = d.dispute_number,
							DisputeToken = d.DisputeId,
							TraceNumber = !string.IsNullOrEmpty(d.TransactionId) ? d.TransactionId.TrimTransactionId() : string.Empty,
							Amount = d.DisputeAmount,
							LastUpdated = DateTime.Parse(d.LastUpdated),
							DueDate = DateTime.Parse(d.DueDate),
							Status = DisputeCodes.ParseStatus(d.Status),
							Comment = d.CommentFromIssuer,
							Action = DisputeCodes.FormatCode(d.action_code, DisputeCodes.ActionDescription(d.action_code)),
							Adjustment = DisputeCodes.FormatCode(d.adjustment_type, DisputeCodes.AdjustmentDescription(d.adjustment_type)),
							ResultJson = JsonConvert.SerializeObject(d),
						};

						// Reason is optional in the reply, so its code, description and the
						// information-required flag are copied only when present.
						if(d.Reason != null)
						{
							dispute.Reason = DisputeCodes.FormatCode(d.Reason.Code, d.Reason.Description);
							dispute.InformationRequired = d.Reason.InfoRequired;
						}

						results.Add(dispute);
					}
				}

				return results;
			}
			catch(Exception ex)
			{
				if(!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:GetDisputes",
						true, ex);
				}
				throw;
			}
		}

		/// <summary>
		/// Maps one dispute the same way GetDisputes does. It returns null when the dispute is not
		/// found and also when anything fails, since exceptions are swallowed here.
		/// </summary>
		public override IDisputeDtail GetDisputeDtail(string disputeToken)
		{
			try
			{
				var dispute = _GetService().FetchDispute(disputeToken);
				if(dispute != null)
				{
					var result = new Dispute
					{
						Raw = dispute, // Current Processor implementation of IDispute
						MerchantId = ProcessorInfo.MerchantId,
						DisputeNumber = dispute.dispute_number,
						DisputeToken = dispute.DisputeId,
						TraceNumber = !string.IsNullOrEmpty(dispute.TransactionId) ? dispute.TransactionId.TrimTransactionId() : string.Empty,
						Amount = dispute.DisputeAmount,
						LastUpdated = DateTime.Parse(dispute.LastUpdated),
						DueDate = DateTime.Parse(dispute.DueDate),
						Status = DisputeCodes.ParseStatus(dispute.Status),
						Comment = dispute.CommentFromIssuer,
						Action = DisputeCodes.FormatCode(dispute.action_code, DisputeCodes.ActionDescription(dispute.action_code)),
						Adjustment = DisputeCodes.FormatCode(dispute.adjustment_type, DisputeCodes.AdjustmentDescription(dispute.adjustment_type)),
						ResultJson = JsonConvert.SerializeObject(dispute),
					};

					if(dispute.Reason != null)
					{
						result.Reason = DisputeCodes.FormatCode(dispute.Reason.Code, dispute.Reason.Description);
						result.InformationRequired = dispute.Reason.InfoRequired;
					}

					return result;
				}
			}
			catch(Exception ex)
			{
				if(!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:GetDisputeDtail",
						true, ex);
				}
			}
			return null;
		}

		/// <summary>
		/// Lists documents received in the range. received_date must parse as a date, and any
		/// failure is rethrown after logging.
		/// </summary>
		public override IList<Processors.Document> GetDocuments(DateRange filterRange)
		{
			if(filterRange == null)
				throw new ArgumentNullException(nameof(filterRange));

			List<Processors.Document> results = new List<Processors.Document>();

			var filter = new DocumentFilter
			{
				ReceivedDate = filterRange,
			};

			try
			{
				var docuemnts = _GetService().GetDocuments(filter.ToString());
				if(docuemnts.Results != null)
				{
					foreach(var d in docuemnts.Results)
					{
						var document = new Processors.Document
						{
							Description = d.Description,
							DocumentId = d.DocumentId,
							ReferenceId = d.ResourceId,
							FileType = DisputeCodes.ParseFileType(d.DocumentType),
							Size = d.Size,
							UploadDate = DateTime.Parse(d.received_date),
						};

						results.Add(document);
					}
				}

				return results;
			}
			catch(Exception ex)
			{
				if(!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:GetDocuments",
						true, ex);
				}
				throw;
			}
		}

		/// <summary>
		/// Opens the file at document.File and uploads it against the dispute named by ReferenceId.
		/// On success the new id is written back into document.DocumentId. Failures, including a
		/// missing file, are only logged, so an unchanged DocumentId is the caller's sign that the
		/// upload failed.
		/// </summary>
		public override void UploadDocument(Processors.Document document)
		{
			FileStream fileStream = null;

			try
			{
				fileStream = new FileStream(document.File, FileMode.Open);
			
				var fDocument = new Contracts.Document
				{
					Resource = "dispute",
					ResourceId = document.ReferenceId,
					Size = document.Size,
					File = document.File,
					Description = document.Description,
					DocumentType = document.FileType.ToString(),
				};

				Contracts.Document uploaded = _GetService().UploadDocument(fDocument, fileStream);

				document.DocumentId = uploaded.DocumentId;
			}
			catch(Exception ex)
			{
				if(!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:UploadDocument",
						true, ex);
				}
			}
			finally
			{
				// Runs whether the upload worked or not, so the file handle is always released.
				fileStream?.Dispose();
			}
		}

		/// <summary>
		/// Argument checks throw to the caller, but a failed delete is only logged and emailed.
		/// </summary>
		public override void DeleteDocument(IDocument document)
		{
			if(document == null)
			{
				throw new ArgumentNullException(nameof(document));
			}
			if(string.IsNullOrWhiteSpace(document.DocumentId))
			{
				throw new ArgumentOutOfRangeException(nameof(document), "token not valid.");
			}

			try
			{
				_GetService().DeleteDocument(document.DocumentId);
			}
			catch(Exception ex)
			{
				if(!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:DeleteDocument",
						true, ex);
				}
				QualelixEftExceptions.TryEmailError(ex, "", false);
			}
		}

		// for Forte, the location_id is used for the customer token scope
		public override string CustomerTokenScope => ProcessorInfo?.MerchantId;
		
		/// <summary>
		/// Creates a customer from the billing address and returns its bare token in
		/// Paymethod_Token. customerNumber is only logged, and the customer record takes its number
		/// from billingAddress. IsSuccess is true whenever the call does not throw, even if no
		/// customer came back.
		/// </summary>
		public override TokenizeResult CreateCustomer(
			string customerNumber, IBillingAddress billingAddress)
		{
			TokenizeResult result = new TokenizeResult();

			try
			{
				ForteService _forte = _GetService();

				string message = "ForteProcessor.CreateCustomer: customerNumber "
					+ customerNumber;
				_logger.Write(message);

				Contracts.Customer customer = BuildCustomer(billingAddress);

				message = "ForteProcessor.CreateCustomer: Billing Address: " +
					" CustomerNumber: '" + billingAddress.CustomerNumber + "'" +
					"  FirstName: '" + billingAddress.FirstName + "'" +
					"  LastName: '" + billingAddress.LastName + "'" +
					"  CompanyName: '" + billingAddress.CompanyName + "'";
				_logger.Write(message);

				if(customer != null)
				{
					message = "ForteProcessor.CreateCustomer: Customer Info: " +
						 " CustomerNumber: '" + customer.CustomerNumber + " '" +
						 " FirstName: '" + customer.FirstName + "'" +
						 "  LastName: '" + customer.LastName + "'" +
						 "  CompanyName: '" + customer.CompanyName + "'";
					_logger.Write(message);
				}

				customer = _forte.CreateCustomer(customer, _logger);

				// Only the first and last four characters of the access id reach the log; for
				// example "abcdefghij" becomes "abcd...ghij". The secure key is never written,
				// only "****". Values of four characters or fewer log as empty.
				string maskedKey = "";
				if (_forte.ApiAccessId != null && _forte.ApiAccessId.Length > 4)
				{
					var accessIdLength = _forte.ApiAccessId.Length;
					maskedKey = _forte.ApiAccessId.Substring(0, 4) + "..."
						+ _forte.ApiAccessId.Substring(accessIdLength - 4, 4);
				}
				string maskedSecureKey = "";
				if (_forte.ApiSecureKey != null && _forte.ApiSecureKey.Length > 4)
				{
					maskedSecureKey = "****";
				}

				message = "ForteProcessor.CreateCustomer: web.CreateCustomer Info: " +
					" OrganizationId: '" + _forte.OrganizationId + "'" +
					"  LocationId: '" + _forte.LocationId + "'" +
					"  ApiAccessId: '" + maskedKey + "'" +
					"  ApiSecureKey: '" + maskedSecureKey + "'" +
					"  UseTestServer: '" + _forte.UseTestServer.ToString() + "'";
				_logger.Write(message);

				if(customer != null)
				{
					message = "ForteProcessor.CreateCustomer: Returned Customer Info: " +
						" CustomerNumber: '" + customer.CustomerNumber + "'" +
						"  FirstName: '" + customer.FirstName + "'" +
						"  LastName: '" + customer.LastName + "'" +
						"  CompanyName: '" + customer.CompanyName + "'" +
						"  CustomerToken: '" + customer.CustomerToken + "'";
					_logger.Write(message);

					if(customer.Response != null)
					{
						message = "ForteProcessor.CreateCustomer: Response: " +
							" response_desc: '" + customer.Response.response_desc + "'" +
							"  response_type: '" + customer.Response.response_type + "'" +
							"  response_code: '" + customer.Response.response_code + "'" +
							"  authorization_code: '" + customer.Response.authorization_code + "'" +
							"  preauth_desc: '" + customer.Response.preauth_desc + "'" +
							"  preauth_result: '" + customer.Response.preauth_result + "'" +
							"  environment: '" + customer.Response.environment + "' ";
						_logger.Write(message);
					}
				}

				result.IsSuccess = true;
				result.Paymethod_Token = customer?.CustomerToken?.RemovePrefix("cst_");
			}
			catch(Exception ex)
			{
				if (!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:CreateCustomer",
						true, ex);
				}

				result.IsSuccess = false;
				result.Message = ex.Message;
				result.Paymethod_Token = null;
				string msg = "ForteProcessor.CreateCustomer: ";
				if(result != null)
				{
					msg += string.Format(" IsSuccess: '{0}' ", result.IsSuccess)
					+ " Message: '" + result.Message + "'"
					+ "  Paymethod_Token: '" + result.Paymethod_Token + "'";
				}
				_logger.Write(ex, msg);
			}

			return result;
		}

		/// <summary>
		/// Paymethod_Token carries the customer token here. IsSuccess is true even when no customer
		/// matched and the token is null, so callers must check the token.
		/// </summary>
		public override TokenizeResult FindCustomerToken(string customerNumber)
		{
			TokenizeResult result = new TokenizeResult();

			try
			{
				ForteService _forte = _GetService();

				result.Paymethod_Token = _forte.FindCustomerToken(customerNumber)
					?.RemovePrefix("cst_");

				result.IsSuccess = true;

				string message = "ForteProcessor.FindCustomerToken: " +
					string.Format(" IsSuccess: '{0}' ", result.IsSuccess)
					+ " Paymethod_Token: '" + result.Paymethod_Token + "'"
					+ "  Message: '" + result.Message + "'";
				_logger.Write(message);
			}
			catch(Exception ex)
			{
				if (!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:FindCustomerToken",
						true, ex);
				}

				result.IsSuccess = false;
				result.Message = ex.Message;
				result.Paymethod_Token = null;
				string msg = "ForteProcessor.FindCustomerToken: ";
				if(result != null)
				{
					msg += string.Format(" IsSuccess: '{0}' ", result.IsSuccess)
					+ " Paymethod_Token: '" + result.Paymethod_Token + "'"
					+ "  Message: '" + result.Message + "'";
				}
				_logger.Write(ex, msg);
			}

			return result;
		}

		/// <summary>
		/// A blank token returns a failed result with a message and sends no request. Errors
		/// produce a result whose message joins all exception messages.
		/// </summary>
		public override CustomerResult GetCustomerByToken(string customerToken)
		{
			CustomerResult result = new CustomerResult();

			if(string.IsNullOrWhiteSpace(customerToken))
			{
				_seftLogger.Write("ForteProcessor:GetCustomerByToken - Empty customer token supplied.",
					true);
				result.Message = "Empty customer token supplied.";
				return result;
			}

			try
			{
				customerToken = customerToken.AppendPrefix("cst_");

				Customer response = _GetService().FetchCustomer(customerToken);
				result = BuildCustomerResult(result, response);
			}
			catch(Exception ex)
			{
				if (!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:GetCustomerByToken",
						true, ex);
				}
				result.IsSuccess = false;
				result.Message = ex.AllExceptionMessages();
			}

			return result;
		}

		/// <summary>
		/// Starts from a failed result that is returned unchanged when nothing matches. When
		/// several customers match, only the first one is used.
		/// </summary>
		public override CustomerResult GetCustomerByCustomerNumber(string customerNumber)
		{
			CustomerResult result = new CustomerResult { IsSuccess = false };

			try
			{
				ForteResult<Contracts.Customer> customers = _GetService().FindCustomer(customerNumber);

				if(customers == null)
					return result;

				if(customers.Results == null || customers.Results.Count == 0)
					return result;

				var customer = customers.Results[0];

				result = BuildCustomerResult(result, customer);
			}
			catch(Exception ex)
			{
				if (!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:GetCustomerByCustomerNumber",
						true, ex);
				}
				result.IsSuccess = false;
				result.Message = ex.AllExceptionMessages();
			}

			return result;
		}

		/// <summary>
		/// A null customer gives IsSuccess false and no Response. A customer without a token is a
		/// failure carrying the gateway's description. Otherwise the fields are copied with
		/// prefixes removed. LocationId and OrganizationId are not null-checked, so a missing value
		/// throws to the calling method's catch.
		/// </summary>
		private CustomerResult BuildCustomerResult(CustomerResult result, Customer customer)
		{
			result.IsSuccess = customer != null;
			if (result.IsSuccess)
			{
				if (customer.CustomerToken == null)
				{
					result.IsSuccess = false;
					result.Message = customer.Response?.response_desc;
				}
				else
				{
					result.Customer = new CustomerInProcessors
					{
						CompanyName = customer.CompanyName,
						CustomerToken =
							customer.CustomerToken.RemovePrefix("cst_"),
						DefaultBillingAddressToken =
							customer.default_billing_address_token?.RemovePrefix
							("add_"),
						DefaultPaymethodToken =
							customer.default_paymethod_token?.RemovePrefix("mth_"),
						DefaultPaymethodType = customer.default_paymethod_type,
						DefaultShippingAddressToken =
							customer.default_shipping_address_token?.RemovePrefix
							("add_"),
						DisplayName = customer.DisplayName,
						FirstName = customer.FirstName,
						LastName = customer.LastName,
						LocationId =
							customer.LocationId.RemovePrefix("loc_"),
						OrganizationId =
							customer.OrganizationId.RemovePrefix("org_"),
						Status = customer.Status,
					};

					if(customer.Addresses != null)
					{
						result.Customer.Addresses = new List<IBillingAddress>();
						foreach(Address a in customer.Addresses)
						{
							result.Customer.Addresses.Add(SetBillingAddr(a));
						}
					}
				}

				// Response is filled for any non-null customer, including the no-token failure, so
				// callers can read the gateway's description in both cases.
				result.Response = new ResponseInProcessors
				{
					Environment = customer.Response?.environment,
					ResponseDesc = customer.Response?.response_desc,
				};
			}
			return result;
		}

		/// <summary>
		/// Maps a gateway address to a billing address with bare tokens. physical_address is read
		/// without a null check, so an address lacking it throws.
		/// </summary>
		private IBillingAddress SetBillingAddr(Address address)
		{
			var billingAddr = new BillingAddress
			{
				AddressToken = address.address_token?.RemovePrefix("add_"),
				AddressType = address.address_type,
				CompanyName = address.company_name,
				CountryCode = address.physical_address.country,
				CustomerToken = address.customer_token?.RemovePrefix
				("cst_"),
				Email = address.email,
				FirstName = address.first_name,
				LastName = address.last_name,
				Locality = address.physical_address.locality,
				Phone = address.phone,
				PostalCode = address.physical_address.postal_code,
				Region = address.physical_address.region,
				StreetLine1 = address.physical_address.street_line1,
				StreetLine2 = address.physical_address.street_line2,
			};
			return billingAddr;
		}

		/// <summary>
		/// Blank input gives a failed result without a request. A reply whose address has no token
		/// is a failure that carries the gateway's description, and otherwise the stored address is
		/// mapped back.
		/// </summary>
		public override AddressResult CreateAddress(string customerToken, IBillingAddress billingAddress)
		{
			AddressResult result = new AddressResult();

			if(string.IsNullOrWhiteSpace(customerToken) || billingAddress == null)
			{
				result.Message = "Supplied customer token and/or billing address is empty.";
				return result;
			}

			try
			{
				customerToken = customerToken.AppendPrefix("cst_");
				var response = _GetService().CreateAddress(customerToken, BuildAddress(billingAddress));

				result.IsSuccess = response != null;
				if(result.IsSuccess)
				{
					if(response.address_token == null)
					{
						result.IsSuccess = false;
						result.Message = response.Response?.response_desc;
					}
					else
					{
						result.Address = SetBillingAddr(response);
					}

					result.Response = new ResponseInProcessors
					{
						Environment = response.Response?.environment,
						ResponseDesc = response.Response?.response_desc,
					};
				}
			}
			catch(Exception ex)
			{
				if (!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:CreateAddress",
						true, ex);
				}
				result.IsSuccess = false;
				result.Message = ex.AllExceptionMessages();
			}

			return result;
		}

		/// <summary>
		/// Same checks and mapping as CreateAddress. The address to change is named by the billing
		/// address's own AddressToken, which BuildAddress sends with its "add_" prefix.
		/// </summary>
		public override AddressResult UpdateAddress(string customerToken, IBillingAddress billingAddress)
		{
			AddressResult result = new AddressResult();

			if(string.IsNullOrWhiteSpace(customerToken) || billingAddress == null)
			{
				result.Message = "Supplied customer token and/or billing address is empty.";
				return result;
			}

			try
			{
				customerToken = customerToken.AppendPrefix("cst_");
				var response = _GetService().UpdateAddress(customerToken,
					BuildAddress(billingAddress));

				result.IsSuccess = response != null;
				if(result.IsSuccess)
				{
					if(response.address_token == null)
					{
						result.IsSuccess = false;
						result.Message = response.Response?.response_desc;
					}
					else
					{
						result.Address = SetBillingAddr(response);
					}

					result.Response = new ResponseInProcessors
					{
						Environment = response.Response?.environment,
						ResponseDesc = response.Response?.response_desc,
					};
				}
			}
			catch(Exception ex)
			{
				if (!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:UpdateAddress",
						true, ex);
				}
				result.IsSuccess = false;
				result.Message = ex.AllExceptionMessages();
			}

			return result;
		}

		/// <summary>
		/// Moves a stored payment method to another customer. Both tokens are required and get
		/// their prefixes before sending. Success requires a payment-method token in the reply, and
		/// LocationId is copied as returned, prefix included.
		/// </summary>
		public override UpdatePaymethodCustomerTokenResult UpdatePaymethodCustomerToken(string paymethodToken, string customerToken)
		{
			UpdatePaymethodCustomerTokenResult result = new UpdatePaymethodCustomerTokenResult { IsSuccess = false };

			if(string.IsNullOrWhiteSpace(paymethodToken) || string.IsNullOrWhiteSpace(customerToken))
			{
				result.Message = "Supplied paymethod and/or customer token is empty.";
				return result;
			}

			try
			{
				paymethodToken = paymethodToken.AppendPrefix("mth_");
				customerToken = customerToken.AppendPrefix("cst_");

				var response = _GetService().UpdatePayMethodCustomerToken(paymethodToken,
					new CustomerToken { customer_token = customerToken });

				if(response != null)
				{
					if(response.paymethod_token == null)
					{
						result.Message = response.response?.response_desc;
					}
					else
					{
						result.CustomerToken = response.customer_token?.RemovePrefix("cst_");
						result.LocationId = response.location_id;
						result.PaymethodToken = response.paymethod_token.RemovePrefix("mth_");
						result.IsSuccess = true;
					}

					result.Response = new ResponseInProcessors
					{
						Environment = response.response?.environment,
						ResponseDesc = response.response?.response_desc,
					};
				}
			}
			catch(Exception ex)
			{
				if (!(ex.Message?.StartsWith("ForteService.") ?? false))
				{
					_seftLogger.Write("ForteProcessor:UpdatePaymethodCustomerToken",
						true, ex);
				}
				result.IsSuccess = false;
				result.Message = ex.AllExceptionMessages();
			}

			return result;
		}

		// service instance is created for each call.

		private ForteService _GetService()
		{
			// Every _GetService caller fails with ObjectDisposedException after Dispose, before
			// the nulled client could be used.
			if(Disposed)
			{
				throw new ObjectDisposedException("ForteProcessor");
			}

			// The test flag selects the test service subclass. Both branches map the settings the
			// same way: MerchantId becomes LocationId, Login becomes the access id and SecureKey
			// the secure key. A null ProcessorInfo throws here.
			if(UseTestServer)
			{
				return new ForteTestService(_httpClient, _seftLogger, ProcessorInfo.Options)
				{
					OrganizationId = ProcessorInfo.OrganizationId,
					LocationId = ProcessorInfo.MerchantId,
					ApiAccessId = ProcessorInfo.Login,
					ApiSecureKey = ProcessorInfo.SecureKey,
					UseTestServer = UseTestServer,
				};
			}

			return new ForteService(_httpClient, _seftLogger, ProcessorInfo.Options)
			{
				OrganizationId = ProcessorInfo.OrganizationId,
				LocationId = ProcessorInfo.MerchantId,
				ApiAccessId = ProcessorInfo.Login,
				ApiSecureKey = ProcessorInfo.SecureKey,
				UseTestServer = UseTestServer,
			};
		}

		/// <summary>
		/// Two-digit years are widened into the current century ("31" gives "2031" in the 2000s).
		/// Other lengths are returned unchanged,
		/// and blank input becomes an empty string. A two-digit value that is not numeric makes
		/// int.Parse throw.
		/// </summary>
		internal static string NormalizeYear(string year)
		{
			if(string.IsNullOrWhiteSpace(year))
				return string.Empty;

			if (year.Length == 2)
			{
				// Integer division drops the last two digits of the current year: 2024 / 100 * 100
				// is 2000, and adding 31 gives 2031.
				return (DateTime.Today.Year / 100 * 100 + int.Parse(year)).ToString();
			}

			return year;
		}

		/// <summary>
		/// The new customer carries exactly one address, built from the same billing data as its
		/// name fields.
		/// </summary>
		internal static Contracts.Customer BuildCustomer(IBillingAddress address)
		{
			return new Contracts.Customer
			{
				CustomerNumber = address.CustomerNumber,
				FirstName = address.FirstName,
				LastName = address.LastName,
				CompanyName = address.CompanyName,
				Addresses = new List<Contracts.Address> { BuildAddress(address) },
			};
		}

		/// <summary>
		/// The "add_" prefix is added only when an address token exists, so a new address is sent
		/// without one. The postal fields are grouped under physical_address, as the gateway
		/// contract expects.
		/// </summary>
		internal static Contracts.Address BuildAddress(IBillingAddress address)
		{
			return new Contracts.Address
			{
				address_token = address.AddressToken?.AppendPrefix("add_"),
				address_type = address.AddressType,
				company_name = address.CompanyName,
				email = address.Email,
				first_name = address.FirstName,
				last_name = address.LastName,
				phone = address.Phone,
				physical_address = new Contracts.PhysicalAddress
				{
					country = address.CountryCode,
					locality = address.Locality,
					postal_code = address.PostalCode,
					region = address.Region,
					street_line1 = address.StreetLine1,
					street_line2 = address.StreetLine2
				},
			};
		}
	}
}
