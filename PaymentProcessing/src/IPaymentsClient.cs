/*
 * Declares the public client for stored payment methods and payments. A card or bank account can
 * be added from a model object, from raw account data, or from an existing token with its last
 * four digits, and each add returns the resulting info object. A payment can be made from a
 * transaction, with or without invoices, from a payer with invoices, or from a payer with one
 * amount. A delete takes either the info object or its integer id.
 */
using PaymentProcessing.Models;
using PaymentProcessing.Models.Payments;
using PaymentProcessing.Processors;
using System.Collections.Generic;

namespace PaymentProcessing
{
    public interface IPaymentsClient
    {
        CreditCardInfo AddCreditCard(CreditCardInfo info);

        CreditCardInfo AddCreditCard(string customerNumber, string accountName, string accountNumber, string expirationMonth, string expirationYear, string securityCode, string address, string postalCode);

        CreditCardInfo AddCreditCard(string customerNumber, string accountName, string token, string lastFourDigits,
            string expirationMonth, string expirationYear, string securityCode, string address, string postalCode, string cardType);

        BankPaymentInfo AddBank(BankPaymentInfo info);

        BankPaymentInfo AddBank(string customerNumber, string accountName, string accountNumber, string routingNumber,
            BankAccountType type);

        BankPaymentInfo AddBank(string customerNumber, string accountName, string token, string lastFourDigits,
            string routingNumber, BankAccountType type);

        CreditCardInfo GetCreditCardInfo(int id);

        IList<CreditCardInfo> GetCustomerCards(string customerNumber);

        IList<BankPaymentInfo> GetCustomerBanks(string customerNumber);

        BankPaymentInfo GetBankPaymentInfo(int id);

        Transaction MakePayment(Transaction trans);

        Transaction MakePayment(PaymentInfo payer, IList<IPaymentInvoice> invoices);

        Transaction MakePayment(Transaction trans, IList<IPaymentInvoice> invoices);

        /// <summary>
        /// The DetailType says what the single amount is for, for example an invoice or unapplied
        /// cash.
        /// </summary>
        Transaction MakePayment(PaymentInfo payer, decimal amount, DetailType type, string reference);

        void DeleteCreditCard(CreditCardInfo info);

        void DeleteCreditCard(int id);

        void DeleteBank(BankPaymentInfo info);

        void DeleteBank(int id);

        string GetCustomerToken(string customerNumber);
    }
}
