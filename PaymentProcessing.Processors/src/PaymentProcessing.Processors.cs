/*
 * Declares the shared vocabulary for the payment processors: enums for payment methods, account
 * types, dispute states, file types, filters and processor kinds, plus interfaces for addresses,
 * customers, disputes, documents, payment details, transactions and results. Many enums give a
 * second or third name to an existing value, so Enum.Parse accepts either spelling, but
 * Enum.ToString on a shared value returns just one of the names and .NET does not say which.
 */
using System.Collections.Generic;

namespace PaymentProcessing.Processors
{
    #region Using Directives

    using System;
    using System.ComponentModel;

    #endregion

    /// <summary>
    /// Values are single bits so that methods can be combined. Keep any new member a distinct power
    /// of two, because WebCapturePayMethod masks and compares these flags.
    /// </summary>
    [Flags]
    public enum AllowedMethods
    {
        /// <summary>
        /// None is zero, so it passes any support mask check.
        /// </summary>
        None            = 0x00,
        /// <summary>
        /// Flags combine by OR. For example, Visa | Mastercard is 0x06, and all six card brands
        /// together are 0x7E (126), or 0x7F with Ach.
        /// </summary>
        Ach             = 0x01,
        Visa            = 0x02,
        Mastercard      = 0x04,
        Discover        = 0x08,
        AmericanExpress = 0x10,
        JCB             = 0x20,
        Diners          = 0x40,
        /// <summary>
        /// These aliases reuse existing bits rather than adding new methods. Enum.Parse is
        /// case-sensitive by default, so both spellings are listed to parse either.
        /// </summary>
        ACH             = Ach,
        MasterCard      = Mastercard
    }

    /// <summary>
    /// Unknown is zero, so an unassigned BankAccountType field reads as Unknown. Saving is only
    /// another name for Savings (1).
    /// </summary>
    public enum BankAccountType
    {
        Unknown = 0,
        Savings = 1,
        Checking = 2,
        Saving = Savings
    }

    /// <summary>
    /// Unknown is zero and is therefore the default for IDispute.Status until it is set. The
    /// aliases map alternate text, such as Documents_Needed or Reviewing, onto the same stored
    /// values.
    /// </summary>
    public enum DisputeStatus
    {
        Unknown = 0,
        Documentation = 1,
        Review = 2,
        Pending = 3,
        Won = 4,
        Lost = 5,
        Recalled = 6,
        Expired = 7,
        Deleted = 8,
        None = Unknown,
        UnKnown = Unknown,
        Reviewing = Review,
        DocumentsNeeded = Documentation,
        Documents_Needed = Documentation
    }

    /// <summary>
    /// None and Unknown share zero, so calling ToString on an unset FileType gives no
    /// extension-like name.
    /// </summary>
    public enum FileType
    {
        Unknown = 0,
        /// <summary>
        /// Member names are lower case, so their ToString output reads like a file extension.
        /// </summary>
        jpeg = 1,
        png = 2,
        tiff = 3,
        txt = 4,
        bmp = 5,
        pdf = 6,
        None = Unknown
    }

    public enum FilterEvent
    {
        /// <summary>
        /// Only Created is given a value; Updated is 1 and Due is 2.
        /// </summary>
        Created = 0, Updated, Due,
        /// <summary>
        /// These aliases share names with the LastUpdated and DueDate properties of IDispute.
        /// ReceivedDate is another name for Created (0).
        /// </summary>
        ReceivedDate = Created, LastUpdated = Updated, DueDate = Due
    }

    public interface IBillingAddress
    {
        string FirstName { get; set; }
        string LastName { get; set; }
        string CompanyName { get; set; }
        string StreetLine1 { get; set; }
        string StreetLine2 { get; set; }
        string Locality { get; set; }
        string Region { get; set; }
        string PostalCode { get; set; }
        string Email { get; set; }
        string Phone { get; set; }
        string CountryCode { get; set; }
        string CustomerNumber { get; set; }
        string CustomerToken { get; set; }
        string AddressToken { get; set; }
        string AddressType { get; set; }
    }

    /// <summary>
    /// Addresses and the default address tokens are separate members, and nothing in this interface
    /// ties a default token to an entry in the list.
    /// </summary>
    public interface ICustomer
    {
        string CustomerToken { get; set; }
        string OrganizationId { get; set; }
        string LocationId { get; set; }
        string DefaultPaymethodType { get; set; }
        string DefaultPaymethodToken { get; set; }
        string DefaultShippingAddressToken { get; set; }
        string DefaultBillingAddressToken { get; set; }
        string Status { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string CompanyName { get; set; }
        string DisplayName { get; set; }

        List<IBillingAddress> Addresses { get; set; }
    }

    /// <summary>
    /// Adds a settable CustomerToken alongside the read-only CustomerNumber inherited from
    /// IPaymentInfo.
    /// </summary>
    public interface ICustomerPaymentInfo : IPaymentInfo
    {
        string CustomerToken { get; set; }
    }

    /// <summary>
    /// The DisplayName attributes are read through TypeDescriptor by data binding and property
    /// grids. MerchantId and Status have none, so they show under their property names.
    /// </summary>
    public interface IDispute
    {
        string MerchantId { get; set; }
        [DisplayName("Trace #")]
        string TraceNumber { get; set; }
        [DisplayName("Dispute #")]
        string DisputeNumber { get; set; }
        [DisplayName("Dispute Token")]
        string DisputeToken { get; set; }
        [DisplayName("Amount")]
        decimal Amount { get; set; }
        [DisplayName("Last Updated")]
        DateTime LastUpdated { get; set; }
        [DisplayName("Due Date")]
        DateTime DueDate { get; set; }
        DisputeStatus Status { get; set; }
    }

    public interface IDisputeDtail : IDispute
    {
        [DisplayName("Comment")]
        string Comment { get; set; }
        [DisplayName("Action")]
        string Action { get; set; }
        [DisplayName("Adjustment")]
        string Adjustment { get; set; }
        [DisplayName("Reason")]
        string Reason { get; set; }
        [DisplayName("Information Required")]
        string InformationRequired { get; set; }
    }

    public interface IDocument
    {
        string DocumentId { get; set; }
        string ReferenceId { get; set; }
        string File { get; set; }
        string Description { get; set; }
        FileType FileType { get; set; }
        int Size { get; set; }
        string UserCode { get; set; }
        DateTime UploadDate { get; set; }
    }

    /// <summary>
    /// CustomerNumber, IsAccountNumberEncrypted and IsCreditCard have no setter here, so each
    /// implementation decides how to produce them.
    /// </summary>
    public interface IPaymentInfo
    {
        string CustomerNumber {get;}
        bool IsAccountNumberEncrypted {get;}
        bool IsCreditCard {get;}
        string AccountName { get; set; }
        string Token { get; set; }
        string LastFourDigits { get; set; }
        string PaymentMethod { get; set; }
        string MerchantId { get; set; }
        string ExpirationMonth { get; set; }
        string ExpirationYear { get; set; }
        string CardType { get; set; }
        string SecurityCode { get; set; }
        string Address { get; set; }
        string PostalCode { get; set; }
        string SavingsOrChecking { get; set; }
        string RoutingNumber { get; set; }
        string EncryptedNumber { get; set; }

        /// <summary>
        /// Two overloads fetch the account number: one takes a decryption key and one does not.
        /// Encrypt takes the plain number.
        /// </summary>
        string GetAccountNumber();
        string GetAccountNumber(string decryptionKey);
        void Encrypt(string number);

        bool IsCommercial { get; set; }
        string ProcurementCode { get; set; }
        string OrderNumber { get; set; }
        /// <summary>
        /// TaxAmount is non-nullable here, while IProcessorTransaction.TaxAmount is nullable, so a
        /// zero here cannot be told apart from a missing value.
        /// </summary>
        decimal TaxAmount { get; set; }
    }

    /// <summary>
    /// The default for traceNumber is taken from the type the caller uses. A call through this
    /// interface passes an empty string even if an implementation declares a different default.
    /// </summary>
    public interface IPaymentProcessor
    {
        /// <summary>
        /// Gets the information of a particular transaction from the Merchant's Console.
        /// </summary>
        TransactionResult SearchTransactionsById(string id, string traceNumber = "");
    }

    public interface IProcessingResult
    {
        bool IsSuccess { get; set; }
        string Message { get; set; }
    }

    /// <summary>
    /// IsCommercial, ProcurementCode and OrderNumber appear both here and on PaymentInfo, so the
    /// same value can be set in two places.
    /// </summary>
    public interface IProcessorTransaction
    {
        string Action { get; set; }
        DateTime TransactionDate { get; set; }
        decimal AuthorizationAmount { get; set; }
        decimal? TaxAmount { get; set; }
        string CustomerNumber { get; set; }
        string Description { get; set; }
        bool IsCommercial { get; set; }
        string TransactionReference { get; set; }
        string AuthorizationCode { get; set; }
        string TraceNumber { get; set; }
        string AuditUser { get; set; }

        /// <summary>
        /// PaymentInfo and BillingAddrInfo are reference-typed and have no default object, so they
        /// are null until assigned.
        /// </summary>
        IPaymentInfo PaymentInfo { get; set; }
        IBillingAddress BillingAddrInfo { get; set; }

        string ReferenceId { get; set; }
        bool IsRecurring { get; set; }
        string ProcurementCode { get; set; }
        string OrderNumber { get; set; }
    }

    public interface IResponse
    {
        string Environment { get; set; }
        string ResponseDesc { get; set; }
    }

    /// <summary>
    /// SalesTaxAmount is nullable but Amount is not. AchId is an int, so it reads as 0 when unset.
    /// </summary>
    public interface ITransactionInfo
    {
        string CardName { get; set; }
        string CardType { get; set; }
        string CardNumber { get; set; }
        string CardSecurityCode { get; set; }
        string CardExpirationMonth { get; set; }
        string CardExpirationYear { get; set; }
        decimal Amount { get; set; }
        decimal? SalesTaxAmount { get; set; }
        string CustomerNumber { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string BillingStreetAddress { get; set; }
        string BillingZipCode { get; set; }
        int AchId { get; set; }

        string MerchantId { get; set; }
        string SwipeData { get; set; }
        bool IsSale { get; set; }
        bool ShouldVerifyAddress { get; set; }
        bool ShouldCreditCustomer { get; set; }

        bool IsAccountNumberEncrypted { get; set; }
    }

    /// <summary>
    /// An enum to distinguish different types of Processors. Possible types include
    /// Forte, IntegraPay and Multiple. The Multiple option is used to handle the cases
    /// of functionality that can be performed by more than one type of Processor.
    /// </summary>
    public enum ProcessorType : int
    {
        /// <summary>
        /// Forte is zero and is therefore default(ProcessorType). An unset field reads as Forte,
        /// not Unknown.
        /// </summary>
        Forte = 0,
        IntegraPay = 1,
        CAM = 2,
        TransNational = 3,
        HeartlandGP = 4,
        Ach = 5,

        /// <summary>
        /// Multiple and Unknown are far outside the range of real processor ids, so adding new
        /// processors will not collide with them.
        /// </summary>
        Multiple = 1000000,

        /// <summary>
        /// NoType and Undetermined are other names for Unknown (1000001), so they compare equal to
        /// it.
        /// </summary>
        Unknown = 1000001,
        NoType = Unknown,
        Undetermined = Unknown
    }

    /// <summary>
    /// This enum is not marked [Flags]. All (3) happens to equal Bank | CreditCard numerically, but
    /// HasFlag-style checks are not implied. Check is another name for Bank (1).
    /// </summary>
    public enum PaymentType : int
    {
        Unknown = 0,
        Bank = 1,
        CreditCard = 2,
        All = 3,
        None = Unknown,
        Check = Bank
    }
}
