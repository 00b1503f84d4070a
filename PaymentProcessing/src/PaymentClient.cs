using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

using PaymentProcessing.Models;
using PaymentProcessing.Models.Payments;
using PaymentProcessing.Models.Processors;
using PaymentProcessing.Processors;
using PaymentProcessing.Processors.Exceptions;
using PaymentProcessing.Data;
using PaymentProcessing.Data.Payments;
using PaymentProcessing.Data.Processors;
using PaymentProcessing.DataServices;
using PaymentProcessing.Extensions;
using PaymentProcessing.Utility;

namespace PaymentProcessing
{
    /// <summary>
    /// Primary public class of library. Performs the functions of adding credit cards, bank accounts,
    /// and payments to the Qualelix database and EFT processor, depending on configuration.
    /// </summary>
    public class PaymentClient : IPaymentsClient
    {
        /// <summary>
        /// Create a new payment processing client that will connect to the Qualelix database with given connection string.
        /// </summary>
        /// <param name="connectionString">Connection string to Qualelix database.</param>
        public PaymentClient(string connectionString)
        {
            _ConnectionString = connectionString;
            _QualelixUser = "QualelixEFT";
        }

        /// <summary>
        /// Create a new payment processing client that will connect to the Qualelix database with given connection string.
        /// </summary>
        /// <param name="connectionString">Connection string to Qualelix database.</param>
        /// <param name="qualelixUser">Existing login user to record as audit user when posting. Optional: will use "QualelixEFT"</param>
        public PaymentClient(string connectionString, string qualelixUser)
        {
            _ConnectionString = connectionString;
            _QualelixUser = qualelixUser;
        }

        /// <summary>
        /// Add a credit card for a given customer, encrypting the card number in the Qualelix database.
        /// </summary>
        /// <param name="customerNumber">Qualelix Customer Number.</param>
        /// <param name="accountName">The name of the card holder.</param>
        /// <param name="accountNumber">The clear text card number to encrypt and store locally.</param>
        /// <param name="expirationMonth">Card expiration month (MM).</param>
        /// <param name="expirationYear">Card expiration year (YY or YYYY).</param>
        /// <param name="securityCode">Additional verification value for card AVS. Optional.</param>
        /// <param name="address">Card AVS address.</param>
        /// <param name="postalCode">Card AVS postal code.</param>
        /// <returns></returns>
        public CreditCardInfo AddCreditCard(string customerNumber, string accountName,
            string accountNumber,
            string expirationMonth, string expirationYear,
            string securityCode,
            string address, string postalCode)
        {
            var info = new CreditCardInfo
            {
                CustomerNumber = customerNumber,
                AccountName = accountName,
                ExpirationMonth = expirationMonth, ExpirationYear = expirationYear,
                SecurityCode = securityCode ?? string.Empty,
                Address = address, PostalCode = postalCode,
                CardType = CreditCardInfo.CreditCardType(accountNumber),
                LastFourDigits = accountNumber.Right(4)
            };
            info.Encrypt(accountNumber);
            return AddCreditCard(info);
        }

        /// <summary>
        /// Add a credit card for a given customer, using a tokenized card number that was provided by the EFT processor.
        /// </summary>
        /// <param name="customerNumber">Qualelix Customer Number</param>
        /// <param name="accountName">The name of the card holder.</param>
        /// <param name="token">The tokenized card number obtained from the EFT processor.</param>
        /// <param name="lastFourDigits">The last four digits in the card number.</param>
        /// <param name="expirationMonth">Card expiration month (MM).</param>
        /// <param name="expirationYear">Card expiration year (YY or YYYY).</param>
        /// <param name="securityCode">Additional verification value for card AVS. Optional.</param>
        /// <param name="address">Card AVS address.</param>
        /// <param name="postalCode">Card AVS postal code.</param>
        /// <param name="cardType">The type of the credit card, MC or VS.</param>
        /// <returns></returns>
        public CreditCardInfo AddCreditCard(string customerNumber, string accountName,
            string token, string lastFourDigits,
            string expirationMonth, string expirationYear,
            string securityCode,
            string address, string postalCode,
            string cardType)
        {
            var info = new CreditCardInfo
            {
                CustomerNumber = customerNumber,
                AccountName = accountName,
                ExpirationMonth = expirationMonth, ExpirationYear = expirationYear,
                SecurityCode = securityCode ?? string.Empty,
                Address = address, PostalCode = postalCode,
                CardType = cardType,
                LastFourDigits = lastFourDigits,
                Token = token
            };
            return AddCreditCard(info);
        }

        /// <summary>
        /// Add a credit card using a credit card model.
        /// </summary>
        /// <param name="info">The credit card to add. The model can be the sensitive credit card with encrypted number, 
        /// or the token model with the token from the EFT processor.</param>
        /// <returns></returns>
        public CreditCardInfo AddCreditCard(CreditCardInfo info)
        {
            if (info == null) throw new ArgumentNullException("info");
            if (string.IsNullOrWhiteSpace(info.CustomerNumber)) throw new ArgumentException("Invalid CustomerNumber."); ;
            if (string.IsNullOrWhiteSpace(info.AccountName)) throw new ArgumentException("Invalid AcccountName.");
            // Either an encrypted number or a gateway token must be present; with neither there is
            // nothing to tokenize or charge.
            if (string.IsNullOrWhiteSpace(info.EncryptedNumber) && string.IsNullOrWhiteSpace(info.Token)) throw new ArgumentException("Card number or Token required.");

            // Resolving the processor first means an unknown customer or invalid merchant setup
            // fails before anything is written.
            var processor = GetCustomerProcessor(info.CustomerNumber) ?? throw new ArgumentException("Invalid CustomerNumber.");

            var ccdb = new CreditCardHandler(_ConnectionString, _QualelixUser);

            // find card-type from unencrypted number
            if (string.IsNullOrWhiteSpace(info.CardType))
                info.CardType = CreditCardInfo.CreditCardType(info.Decrypt());

            // find payment-method from EFT processor info
            if (string.IsNullOrWhiteSpace(info.PaymentMethod))
                info.PaymentMethod = ((MerchantInfo)processor.ProcessorInfo).CCPosting.PaymentMethod;

            // if we don't have a token, get it from the EFT processor
            if (string.IsNullOrWhiteSpace(info.Token))
            {
                // The gateway call fills in the token on the model; a failed call throws, so no
                // card row is saved without a token.
                var tokenized = processor.TokenizeAccount(info);
                if (!tokenized.IsSuccess) throw new QualelixEftException(tokenized.Message);
            }

            // The clear-text number is dropped before the record is stored, so only the token
            // reaches the database; the column takes an empty string, not null.
            info.EncryptedNumber = string.Empty; // We will delete the info, so it can't be there. Cannot be null.
            info.MerchantId = processor.ProcessorInfo.MerchantId;
            ccdb.Add(info);

            return info;
        }

        /// <summary>
        /// Get a list of all credit cards on file, for a given customer.
        /// </summary>
        /// <param name="customerNumber">Qualelix Customer Number</param>
        /// <returns></returns>
        public IList<CreditCardInfo> GetCustomerCards(string customerNumber)
        {
            var ccdb = new CreditCardHandler(_ConnectionString, null);
            return ccdb.GetCustomerCards(customerNumber);
        }

        /// <summary>
        /// Get the details for a particular credit card entry.
        /// </summary>
        /// <param name="id">The ID of the Qualelix record for the credit card.</param>
        /// <returns></returns>
        public CreditCardInfo GetCreditCardInfo(int id)
        {
            var ccdb = new CreditCardHandler(_ConnectionString, null);
            return ccdb.Fetch(id);
        }

        /// <summary>
        /// Add a bank account for a given customer, encrypting the account number in the Qualelix database.
        /// Bank Code will be automatically determined from the Routing Number.
        /// </summary>
        /// <param name="customerNumber">The Qualelix Customer Number.</param>
        /// <param name="accountName">The Name of the bank account.</param>
        /// <param name="accountNumber">The clear text account number to encrypt and store.</param>
        /// <param name="routingNumber">The bank account routing number.</param>
        /// <param name="type">The bank account type.</param>
        /// <returns></returns>
        public BankPaymentInfo AddBank(string customerNumber, string accountName, string accountNumber, string routingNumber, BankAccountType type)
        {
            if (string.IsNullOrWhiteSpace(customerNumber)) throw new ArgumentNullException("customerNumber");
            if (string.IsNullOrWhiteSpace(accountName)) throw new ArgumentNullException("accountName");
            if (string.IsNullOrWhiteSpace(accountNumber)) throw new ArgumentNullException("accountNumber");
            if (string.IsNullOrWhiteSpace(routingNumber)) throw new ArgumentNullException("routingNumber");

            var info = new BankPaymentInfo
            {
                CustomerNumber = customerNumber, AccountName = accountName,
                AccountType = type, RoutingNumber = routingNumber,
                LastFourDigits = accountNumber.Right(4)
            };
            info.Encrypt(accountNumber);
            return AddBank(info);
        }

        /// <summary>
        /// Add a bank account for a given customer using tokenized account number provided by the EFT processor.
        /// </summary>
        /// <param name="customerNumber">The Qualelix Customer Number</param>
        /// <param name="accountName">The name of the bank account.</param>
        /// <param name="token">The tokenized account number obtained from the EFT processor.</param>
        /// <param name="lastFourDigits">The last four digits of the account number.</param>
        /// <param name="routingNumber">The bank account routing number.</param>
        /// <param name="type">The bank account type.</param>
        /// <returns></returns>
        public BankPaymentInfo AddBank(string customerNumber, string accountName, string token, string lastFourDigits, string routingNumber, BankAccountType type)
        {
            if (string.IsNullOrWhiteSpace(customerNumber)) throw new ArgumentNullException("customerNumber");
            if (string.IsNullOrWhiteSpace(accountName)) throw new ArgumentNullException("accountName");
            if (string.IsNullOrWhiteSpace(routingNumber)) throw new ArgumentNullException("routingNumber");

            var info = new BankPaymentInfo
            {
                CustomerNumber = customerNumber, AccountName = accountName,
                AccountType = type, RoutingNumber = routingNumber,
                LastFourDigits = lastFourDigits, Token = token
            };
            return AddBank(info);
        }

        /// <summary>
        /// Add a bank account for a customer using a bank account model.
        /// </summary>
        /// <param name="info">The bank account model. The model can be the sensitive bank account with encrypted number,
        /// or the token model with the token from the EFT processor.</param>
        /// <returns></returns>
        public BankPaymentInfo AddBank(BankPaymentInfo info)
        {
            if (info == null) throw new ArgumentNullException("info");
            if (string.IsNullOrWhiteSpace(info.CustomerNumber)) throw new ArgumentException("Invalid CustomerNumber."); ;
            if (string.IsNullOrWhiteSpace(info.AccountName)) throw new ArgumentException("Invalid AcccountName.");
            // BankCode is not derived here; the caller must set it, and it is then checked against
            // the bank table.
            if (string.IsNullOrWhiteSpace(info.BankCode)) throw new ArgumentException("Invalid BankCode.");

            var processor = GetCustomerProcessor(info.CustomerNumber) ?? throw new ArgumentException("Invalid CustomerNumber.");

            var bankdb = new BankHandler(_ConnectionString, _QualelixUser);
            if (!bankdb.VerifyBank(info.BankCode)) throw new ArgumentException("Invalid BankCode.");

            // find payment-method from EFT processor info
            if (string.IsNullOrWhiteSpace(info.PaymentMethod))
                info.PaymentMethod = ((MerchantInfo)processor.ProcessorInfo).ACHPosting.PaymentMethod;

            // if we don't have a token, get it from the EFT processor
            if (string.IsNullOrWhiteSpace(info.Token))
            {
                var tokenized = processor.TokenizeAccount(info);
                if (tokenized.IsSuccess)
                {
                    // Same rule as for cards: the clear number never reaches the stored row once a
                    // token exists.
                    info.EncryptedNumber = string.Empty; // We will delete the info, so it can't be there. Cannot be null.
                    info.MerchantId = processor.ProcessorInfo.MerchantId;
                    bankdb.Add(info);
                }
                else
                    throw new QualelixEftException(tokenized.Message);
            }
            else
            {
                // A caller-supplied token skips the gateway call, so MerchantId is left as the
                // caller set it.
                info.EncryptedNumber = string.Empty; // We will delete the info, so it can't be there. Cannot be null.
                bankdb.Add(info);
            }          

            return info;
        }

        /// <summary>
        /// Get a list of all bank accounts on file for a given customer.
        /// </summary>
        /// <param name="customerNumber">The Qualelix Customer Number</param>
        /// <returns></returns>
        public IList<BankPaymentInfo> GetCustomerBanks(string customerNumber)
        {
            var bankdb = new BankHandler(_ConnectionString, null);
            return bankdb.GetCustomerBanks(customerNumber);
        }

        /// <summary>
        /// Get the details for a single bank account with a given ID.
        /// </summary>
        /// <param name="id">The ID of the Qualelix record for the account.</param>
        /// <returns></returns>
        public BankPaymentInfo GetBankPaymentInfo(int id)
        {
            var bankdb = new BankHandler(_ConnectionString, null);
            return bankdb.Fetch(id);
        }

        /// <summary>
        /// Make an EFT Sale transaction for a payer and a specified list of invoice numbers and invoice amounts.
        /// </summary>
        /// <param name="payer">
        /// The datasource containing credit card info or card number.
        /// A new Transaction object will be made for this payer and returned.
        /// </param>
        /// <param name="invoices">A list of invoice numbers and respective payment amounts for this transaction.</param>
        /// <returns></returns>
        public Transaction MakePayment(PaymentInfo payer, IList<IPaymentInvoice> invoices)
        {
            var trans = new Transaction
            {
                PaymentInfo = payer,
                CustomerNumber = payer.CustomerNumber
            };
            return MakePayment(trans, invoices);
        }

        /// <summary>
        /// Make an EFT Sale transaction for a specified list of invoice numbers and invoice amounts.
        /// </summary>
        /// <param name="trans">
        /// The ready-to-post financial transaction, containing PaymentInfo of the card or account to
        /// debit for the payment. Optionally contains offsetting bank Gl account, other
        /// UIAM pertainent details, description, audit user, comma-delmimited list of invoice numbers,
        /// and transaction code ("SALE" vs. "MOTO" or Mail Order/Telephone) if the PaymentType is CreditCard.
        /// </param>
        /// <param name="invoices">A list of invoice numbers and respective payment amounts for this transaction.</param>
        /// <returns></returns>
        public Transaction MakePayment(Transaction trans, IList<IPaymentInvoice> invoices)
        {
            if (!PaymentsEnabled()) throw new InvalidOperationException("Payment processing is unavailable.");
            if (trans == null) throw new ArgumentNullException("trans");

            var info = trans.PaymentInfo;
            if (info == null) throw new ArgumentNullException("info");
            if (string.IsNullOrWhiteSpace(info.CustomerNumber)) throw new ArgumentException("Invalid CustomerNumber."); ;

            var processor = GetCustomerProcessor(info.CustomerNumber) ?? throw new ArgumentException("Invalid CustomerNumber.");

            var trndb = new TransactionHandler(_ConnectionString);

            trans.IsSale = true;
            // A single invoice is recorded against its own number; several invoices record number
            // 0 and the summed amount, e.g. 40.00 + 60.00 gives 100.00.
            if (invoices.Count == 1)
            {
                trans.InvoiceNumber = invoices[0].InvoiceNumber;
                trans.Amount = invoices[0].PaymentAmount;
                if (trans.Description == null)
                    trans.Description = $"Invoice {invoices[0].InvoiceNumber}";
            }
            else
            {
                trans.InvoiceNumber = 0;
                trans.Amount = invoices.Sum(i => i.PaymentAmount);
                if (trans.Description == null)
                    trans.Description = "Multiple Invoices";
            }
            trans.TypeUIAM = DetailType.Invoice;
            if (string.IsNullOrWhiteSpace(info.PaymentMethod))
            {
                if (info.IsCreditCard)
                {
                    info.PaymentMethod = ((MerchantInfo)processor.ProcessorInfo).CCPosting.PaymentMethod;
                }
                else
                {
                    info.PaymentMethod = ((MerchantInfo)processor.ProcessorInfo).ACHPosting.PaymentMethod;
                }
            }
            if (string.IsNullOrWhiteSpace(trans.AuditUser))
                trans.AuditUser = _QualelixUser ?? "QualelixEFT";

            // The transaction row is saved before the gateway call so its Id exists for the
            // invoice lines and the response updates.
            trndb.Add(trans);

            // One detail line per invoice, keyed by the new transaction Id, carries how the total
            // is split.
            foreach (var invoice in invoices)
                trndb.AddAchInvoice(trans.Id, invoice.InvoiceNumber, invoice.PaymentAmount);

            // The gateway result is written back whether or not it succeeded, so a rejected
            // attempt still leaves a record.
            var result = processor.ProcessTransaction(trans);
            if (info.IsCreditCard)
                trndb.UpdateTransactionResponse(trans, result, string.Empty,
                    info.CardType, result.TransactionId, info.LastFourDigits,
                    info.ExpirationMonth, info.ExpirationYear);
            else
                trndb.UpdateTransactionResponse(trans, result, string.Empty,
                    info.CardType, result.TransactionId, string.Empty, string.Empty, string.Empty);
            // Only response code "A01" counts as approved in the stored status text; posting below
            // is decided by IsSuccess instead.
            var status = result.ResponseCode == "A01" ? "Y" : "N";
            var msg = status == "Y" ? "APPROVED" : "REJECTED";
            trndb.UpdateTransactionSubmitted(trans.Id, "Y", result.TransactionId, msg, result.Message);

            if (result.IsSuccess)
            {
                // Posting to receivables happens only after a successful charge, under the
                // customer's branch and today's date.
                var branchinfo = GetBranchInfo(trans.CustomerNumber);
                var grouptype = trans.PaymentInfo.IsCreditCard ? TransactionGroup.CreditCards : TransactionGroup.ACH;
                bool isCash = true;
                var posting = new PostPayments(trans.AuditUser, _ConnectionString, branchinfo.Code,
                    processor.ProcessorInfo.MerchantId, grouptype, isCash, DateTime.Today.Date, "Posting EFT Payment");
                var postresult = posting.DoPosting(trans);
                // When the gateway settles at once, the transaction is marked settled and its
                // pending flag cleared; otherwise it stays pending.
                if (result.ImmediateSettlement)
                {
                    trndb.UpdateTransactionSettled(trans.Id, result.SettlementDate ?? DateTime.Today);
                    var transDs = new TransactionDataService(_ConnectionString);
                    transDs.UpdateHasPendingEftByAchId(trans.Id, false);
                }           
            }
            else
                throw new QualelixEftException(result.Message);

            return trans;
        }

        /// <summary>
        /// Make an EFT Sale transaction for a specified type and amount.
        /// </summary>
        /// <param name="payer">Payment info for account to charge.</param>
        /// <param name="amount">Charge amount.</param>
        /// <param name="type">The UIAM type associated with transaction.</param>
        /// <param name="reference">
        /// The reference of associated transaction, in type-dependent form:<para />
        /// AdvancedDeposit = Job number; Invoice = Invoice number; Miscellaneous = Account number.
        /// </param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">The given reference is missing.</exception>
        /// <exception cref="ArgumentOutOfRangeException">The given type or reference is invalid.</exception>
        public Transaction MakePayment(PaymentInfo payer, decimal amount, DetailType type, string reference)
        {
            // Builds a transaction for one charge whose reference meaning depends on the detail
            // type.
            var info = new Transaction
            {
                PaymentInfo = payer,
                CustomerNumber = payer.CustomerNumber,
                TypeUIAM = type,
                Amount = amount
            }; ;
            switch (type)
            {
                case DetailType.AdvancedDeposit:
                    info.JobNumber = reference ?? throw new ArgumentNullException("reference");
                    info.Description = "Advanced Deposit: " + info.JobNumber;
                    break;

                case DetailType.Invoice:
                    var reflist = new List<IPaymentInvoice>();
                    try
                    {
                        // A reference that is null or not an integer becomes
                        // ArgumentOutOfRangeException rather than a parse error.
                        var invnum = int.Parse(reference);
                        var iref = new InvoicePayment { InvoiceNumber = invnum, PaymentAmount = amount };
                        reflist.Add(iref);
                    }
                    catch (Exception ex) { throw new ArgumentOutOfRangeException("reference", ex); }
                    return MakePayment(info, reflist);

                case DetailType.Miscellaneous:
                    info.MiscellaneousAccount = reference ?? throw new ArgumentNullException("reference");
                    info.Description = "Miscellaneous";
                    break;

                // Unapplied cash needs no reference, so the reference argument is ignored.
                case DetailType.UnappliedCash:
                    info.Description = "Miscellaneous";
                    break;

                default:
                    throw new ArgumentOutOfRangeException("type");
            }

            return MakePayment(info);
        }

        /// <summary>
        /// Execute a single Sale or Credit payment-type transaction with an EFT processor.
        /// </summary>
        /// <param name="trans">
        /// The ready-to-post financial transaction, containing PaymentInfo of the card or account to
        /// debit for the payment. Optionally contains offsetting bank Gl account, other
        /// UIAM pertainent details, description, audit user, comma-delmimited list of invoice numbers,
        /// and transaction code ("SALE" vs. "MOTO" or Mail Order/Telephone) if the PaymentType is CreditCard.
        /// </param>
        /// <returns></returns>
        public Transaction MakePayment(Transaction trans)
        {
            if (!PaymentsEnabled()) throw new InvalidOperationException("Payment processing is unavailable.");
            if (trans == null) throw new ArgumentNullException("trans");

            // Invoice payments go through the invoice path so an invoice detail line is written
            // for the single invoice.
            if (trans.TypeUIAM == DetailType.Invoice)
            {
                var invoiceList = new List<IPaymentInvoice>();
                var invoice = new InvoicePayment
                {
                    InvoiceNumber = trans.InvoiceNumber,
                    PaymentAmount = trans.Amount,
                };
                invoiceList.Add(invoice);

                return MakePayment(trans, invoiceList);
            }
            else
            {
                var info = trans.PaymentInfo;
                if (info == null) throw new ArgumentNullException("info");
                if (string.IsNullOrWhiteSpace(info.CustomerNumber)) throw new ArgumentException("Invalid CustomerNumber."); ;

                var processor = GetCustomerProcessor(info.CustomerNumber) ?? throw new ArgumentException("Invalid CustomerNumber.");

                var trndb = new TransactionHandler(_ConnectionString);

                // A transaction already flagged as a credit stays a refund; anything else is sent
                // as a sale.
                if (!trans.IsCredit)
                    trans.IsSale = true;
                if (string.IsNullOrWhiteSpace(info.PaymentMethod))
                {
                    if (info.IsCreditCard)
                    {
                        info.PaymentMethod = ((MerchantInfo)processor.ProcessorInfo).CCPosting.PaymentMethod;
                    }
                    else
                    {
                        info.PaymentMethod = ((MerchantInfo)processor.ProcessorInfo).ACHPosting.PaymentMethod;
                    }
                }
                if (string.IsNullOrWhiteSpace(trans.AuditUser))
                    trans.AuditUser = _QualelixUser ?? "QualelixEFT";

                trndb.Add(trans);

                var result = processor.ProcessTransaction(trans);
                if (info.IsCreditCard)
                    trndb.UpdateTransactionResponse(trans, result, string.Empty,
                        info.CardType, result.TransactionId, info.LastFourDigits,
                        info.ExpirationMonth, info.ExpirationYear);
                else
                    trndb.UpdateTransactionResponse(trans, result, string.Empty,
                        info.CardType, result.TransactionId, string.Empty, string.Empty, string.Empty);
                // For an approved credit the stored status reads "REFUNDED" rather than
                // "APPROVED".
                var status = result.ResponseCode == "A01" ? (trans.IsCredit ? "REFUNDED" : "APPROVED") : "REJECTED";
                trndb.UpdateTransactionSubmitted(trans.Id, "Y", result.TransactionId, status, result.Message);

                if (result.IsSuccess)
                {
                    var branchinfo = GetBranchInfo(trans.CustomerNumber);
                    var grouptype = trans.PaymentInfo.IsCreditCard ? TransactionGroup.CreditCards : TransactionGroup.ACH;
                    bool isCash = true;
                    var posting = new PostPayments(trans.AuditUser, _ConnectionString, branchinfo.Code,
                        processor.ProcessorInfo.MerchantId, grouptype, isCash, DateTime.Today.Date, "Posting EFT Payment");
                    var postResult = posting.DoPosting(trans);
                    if (result.ImmediateSettlement)
                    {
                        trndb.UpdateTransactionSettled(trans.Id, result.SettlementDate ?? DateTime.Today);
                        var transDs = new TransactionDataService(_ConnectionString);
                        transDs.UpdateHasPendingEftByAchId(trans.Id, false);
                    }
                }
                else
                    throw new QualelixEftException(result.Message);

                return trans;
            }
        }

        /// <summary>
        /// Delete a single stored credit card. Both the Qualelix Credit Card table and the payment gateway
        /// will be updated. Deleting the Qualelix record for a valid Id is enough.
        /// </summary>
        /// <param name="info">The credit card information. Must contain the CustomerNumber, also, to find EFT processor and
        /// credentials for updateing payment gateway tokenized credit card vault.</param>
        /// <exception cref="T:ArgumentException">Invalid CustomerNumber found.</exception>
        public void DeleteCreditCard(CreditCardInfo info)
        {
            var processor = GetCustomerProcessor(info.CustomerNumber) ?? throw new ArgumentException("Invalid CustomerNumber.");
            var ccdb = new CreditCardHandler(_ConnectionString, _QualelixUser);
            // Gateway deletion failures are swallowed so the local record is removed regardless.
            try
            {
                if (processor.CanDeleteCreditCards)
                {
                    processor.DeletePaymentInfo(info);
                }
            }
            catch { }
            ccdb.Delete(info);
        }
        /// <summary>
        /// Delete a single stored credit card, given its ID. Both the Qualelix Credit Card table and the payment gateway
        /// will be updated. Deleting the Qualelix record for a valid Id is enough.
        /// </summary>
        /// <param name="id">The Id of the credit card record to delete, from table SS_Credit_Card.Credit_Card_Id of Qualelix database.</param>
        public void DeleteCreditCard(int id)
        {
            var ccdb = new CreditCardHandler(_ConnectionString, _QualelixUser);
            var info = ccdb.Fetch(id);
            if (info == null)
                throw new QualelixEftException("No record matching Id found.");
            DeleteCreditCard(info);
        }

        /// <summary>
        /// Delete a single stored bank account. Both the Qualelix Bank Account table and the payment gateway
        /// will be updated. Deleting the Qualelix record for a valid Id is enough.
        /// </summary>
        /// <param name="info">The bank account information. Must contain the CustomerNumber, also, to find EFT processor and
        /// credentials for updateing payment gateway tokenized credit card vault.</param>
        /// <exception cref="T:ArgumentException">Invalid CustomerNumber found.</exception>
        public void DeleteBank(BankPaymentInfo info)
        {
            var processor = GetCustomerProcessor(info.CustomerNumber) ?? throw new ArgumentException("Invalid CustomerNumber.");
            var bankdb = new BankHandler(_ConnectionString, _QualelixUser);
            try
            {
                // The same capability flag as for cards gates gateway deletion of bank accounts.
                if (processor.CanDeleteCreditCards)
                    processor.DeletePaymentInfo(info);
            }
            catch { }
            bankdb.Delete(info);
        }
        /// <summary>
        /// Delete a single stored bank account, given its ID. Both the Qualelix Bank Account table and the payment gateway
        /// will be updated. Deleting the Qualelix record for a valid Id is enough.
        /// </summary>
        /// <param name="id">The Id of the bank account record to delete, from table SS_Bank_Account.Bank_Account_Id of Qualelix database.</param>
        public void DeleteBank(int id)
        {
            var bankdb = new BankHandler(_ConnectionString, _QualelixUser);
            var info = bankdb.Fetch(id);
            if (info == null)
                throw new QualelixEftException("No record matching Id found.");
            DeleteBank(info);
        }

        /// <summary>
        /// Check the availability of the payment system. This includes the customer-entitlement to the feature
        /// and the status of the current accounting period.
        /// </summary>
        /// <returns></returns>
        public bool PaymentsEnabled()
        {
            // Payments require both the EFT license flag and an open accounting period for today;
            // either check failing returns false.
            using (var cn = new SqlConnection(_ConnectionString))
            {
                cn.Open();

                // Purpose License
                using (var cmd = new SqlCommand("SELECT ISNULL(Use_EFT_API, 'N') FROM dbo.SS_Setup_Modules WHERE Setup_Id = 1;",cn))
                {
                    cmd.CommandType = CommandType.Text;
                    // A missing setup row yields null, which is not "Y", so payments are reported
                    // unavailable.
                    var license = (string)cmd.ExecuteScalar();
                    if (license != "Y") return false;
                }

                // Current Accounting Period status
                using (var cmd = new SqlCommand("SELECT Status FROM dbo.GL_Accounting_Period WHERE Start_Date <= @d and End_Date >= @d;", cn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("@d", DateTime.Today);
                    // With no period covering today the query returns null, which also reports
                    // payments unavailable.
                    var period = (string)cmd.ExecuteScalar();
                    if (period != "O") return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Get the tokenized card number for the specified customer, if it exists. Otherwise, this method will attempt
        /// to create a stored tokenized account for customer and return its token.
        /// </summary>
        /// <param name="customerNumber">The Customer Number for which to retrieve or establish a tokenized account.</param>
        /// <returns></returns>
        public string GetCustomerToken(string customerNumber)
        {
            var processor = GetCustomerProcessor(customerNumber) ?? throw new ArgumentException("Invalid CustomerNumber.");
            // Processors that do not keep customer records return null instead of a token.
            if (!processor.SupportsCustomer) return null;

            var cusdb = new CustomerBillingHandler(_ConnectionString, _QualelixUser);
            var token = cusdb.GetCustomerToken(customerNumber, processor.CustomerTokenScope);
            // No stored token means the gateway customer is looked up or created and its token
            // saved for the processor's scope.
            if (token == null)
            {
                var billto = cusdb.GetPrimaryBilling(customerNumber);
                var result = processor.FindOrCreateCustomer(customerNumber, billto);
                if (result.IsSuccess)
                {
                    token = result.Paymethod_Token;
                    cusdb.SetCustomerToken(customerNumber, processor.CustomerTokenScope, token);
                }
            }

            return token;
        }

        /// <summary>
        /// Links a stored payment method to the gateway customer, creating that customer when no
        /// token is stored yet.
        /// </summary>
        private void LinkCustomerAccount(string customerNumber, string paymethodToken)
        {
            var processor = GetCustomerProcessor(customerNumber) ?? throw new ArgumentException("Invalid CustomerNumber.");
            if (processor.SupportsCustomer)
            {
                var cusdb = new CustomerBillingHandler(_ConnectionString, _QualelixUser);
                var token = cusdb.GetCustomerToken(customerNumber, processor.CustomerTokenScope);
                // The link call runs only when the customer was just created; an existing token
                // leads to no link call here.
                if (token == null)
                {
                    var billto = cusdb.GetPrimaryBilling(customerNumber);
                    var result = processor.CreateCustomer(customerNumber, billto);
                    if (result.IsSuccess)
                    {
                        token = result.Paymethod_Token;
                        cusdb.SetCustomerToken(customerNumber, processor.CustomerTokenScope, token);
                        processor.LinkCustomerAccount(token, paymethodToken);
                    }
                }
            }
        }

        /// <summary>
        /// Get a properly configured PaymentProcessor instance for a given Customer Number.
        /// </summary>
        /// <param name="customerNumber"></param>
        /// <returns></returns>
        private PaymentProcessor GetCustomerProcessor(string customerNumber)
        {
            // Every public operation resolves the processor through here, so the merchant setup
            // for the customer decides which gateway is used.
            var merchdb = new MerchantHandler(_ConnectionString);
            var merchInfo = merchdb.FetchMerchantInfoForCustomer(customerNumber);
            var processor = MerchantHandler.CreateProcessor(merchInfo) ?? throw new ArgumentException("Invalid CustomerNumber.");

            // Merchant settings that fail validation stop the operation before any gateway or
            // database call.
            if (!processor.ValidateProcessorInfo())
                throw new QualelixEftException("Merchant Info is not valid for customer " + customerNumber + ".");

            return processor;
        }

        /// <summary>
        /// Returns the customer's branch, or null when the customer number is blank or not found.
        /// </summary>
        private LookupItem GetBranchInfo(string customerNumber)
        {
            if (!string.IsNullOrWhiteSpace(customerNumber))
            {
                using (var cn = new SqlConnection(_ConnectionString))
                using (var cmd = new SqlCommand(@"SELECT br.Branch_Id, br.Branch_Code, br.[Description]
FROM dbo.AR_Branch br INNER JOIN dbo.AR_Customer cu ON cu.Branch_Id = br.Branch_Id
WHERE cu.Customer_Number = @Customer_Number", cn))
                {
                    cmd.CommandType = CommandType.Text;
                    // A timeout of 0 lets the query wait without limit.
                    cmd.CommandTimeout = 0;
                    cmd.Parameters.AddWithValue("@Customer_Number", customerNumber);
                    cn.Open();
                    using (var reader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (reader.Read())
                        {
                            return new LookupItem(reader.GetInt32(0), reader.GetString(1), reader.GetString(2));
                        }
                    }
                }
            }
            return null;

        }

        private readonly string _ConnectionString;
        private readonly string _QualelixUser;
    }
}
