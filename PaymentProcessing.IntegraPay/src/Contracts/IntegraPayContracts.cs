/*
 * Defines the messages exchanged with the payment service. The login, stored-card charge,
 * scheduled payment and status acknowledgement messages are JSON bodies that the REST service
 * reads and writes with DataContractJsonSerializer. The card-vault requests and responses also
 * carry XmlSerializer attributes, so SerializationHelper can turn them into and out of XML
 * documents rooted at request and response. The vault request types inherit the credentials and a
 * command name from VaultRequestBase, and each constructor fixes its own command. Audit is nested
 * in three request types to record the user name and IP address sent with the call.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace PaymentProcessing.IntegraPay.Contracts
{
    #region Login Request/Response
    /// <summary>
    /// Posted as JSON to the login endpoint; the same Username also fills the business segment of
    /// every REST resource path the service builds.
    /// </summary>
    [DataContract]
    internal class LoginRequest
    {
        [DataMember(Name = "Username")]
        public string Username { get; set; }

        [DataMember(Name = "Password")]
        public string Password { get; set; }
    }

    [DataContract]
    internal class LoginResponse
    {
        [DataMember(Name = "access_token")]
        public string AccessToken { get; set; }

        /// <summary>
        /// Read as a number of seconds: the service adds it to the time the login request was sent,
        /// so 3600 with a send at 10:00:00 UTC gives an expiry of 11:00:00.
        /// </summary>
        [DataMember(Name = "expires_in")]
        public int ExpiresIn { get; set; }

        /// <summary>
        /// Used with AccessToken as the scheme and the parameter of the Authorization header on
        /// every later API call.
        /// </summary>
        [DataMember(Name = "token_type")]
        public string TokenType { get; set; }
    }
    #endregion

    #region Card Transaction Request/Response
    /// <summary>
    /// Body of a charge against a payer's stored card; the payer is chosen by the resource path,
    /// not by anything in this body.
    /// </summary>
    [DataContract]
    internal class StoredCardTransaction
    {
        [DataMember(Name = "reference")]
        public string Reference { get; set; }

        [DataMember(Name = "amount")]
        public decimal Amount { get; set; }

        /// <summary>
        /// Sent as COMPLETE unless the caller sets another process type.
        /// </summary>
        [DataMember(Name = "processType")]
        public string ProcessType { get; set; } = "COMPLETE";

        [DataMember(Name = "description")]
        public string Description { get; set; }

        /// <summary>
        /// The JSON name comes from the DataMember, so the property's lowercase spelling does not
        /// change the wire format; AUD is sent unless the caller overrides it.
        /// </summary>
        [DataMember(Name = "currencyCode")]
        public string currencyCode { get; set; } = "AUD";

        [DataMember(Name = "audit")]
        public Audit Audit { get; set; }
    }

    [DataContract]
    internal class Audit
    {
        [DataMember(Name = "userName")]
        public string UserName { get; set; }

        [DataMember(Name = "userIP")]
        public string UserIP { get; set; }
    }

    [DataContract]
    internal class CardTransactionResult
    {
        [DataMember(Name = "bankreference")]
        public string BankReference { get; set; }

        [DataMember(Name = "reference")]
        public string Reference { get; set; }

        [DataMember(Name = "statusCode")]
        public string StatusCode { get; set; }

        [DataMember(Name = "subStatusCode")]
        public string SubStatusCode { get; set; }

        [DataMember(Name = "statusDescription")]
        public string StatusDescription { get; set; }

        [DataMember(Name = "processedAmount")]
        public decimal ProcessedAmount { get; set; }

        /// <summary>
        /// Has no DataMember, so DataContractJsonSerializer neither reads nor writes it; after
        /// deserialization it stays null until code sets it.
        /// </summary>
        public string CardType { get; set; }
    }
    #endregion

    #region Scheduled Payment Request/Response
    [DataContract]
    internal class SchedulePayment
    {
        /// <summary>
        /// The default is read from the local clock when the object is constructed, as a date-only
        /// string; an instance built before midnight and sent after it still carries the earlier
        /// day.
        /// </summary>
        [DataMember(Name = "date")]
        public string Date { get; set; } = DateTime.Today.ToString(@"yyyy-MM-dd");

        [DataMember(Name = "amount")]
        public decimal Amount { get; set; }

        [DataMember(Name = "reference")]
        public string Reference { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "subBusinessId")]
        public string SubBusinessId { get; set; }

        [DataMember(Name = "audit")]
        public Audit Audit { get; set; }
    }

    [DataContract]
    internal class SchedulePaymentResponse
    {
        /// <summary>
        /// Kept as the string the schedule call returns.
        /// </summary>
        [DataMember(Name = "scheduledPaymentId")]
        public string ScheduledPaymentId { get; set; }
    }
    #endregion

    #region Acknowledgement Request/Response
    [DataContract]
    internal class StatusAcknowledge
    {
        /// <summary>
        /// Sent as a JSON number, while the references in the other contracts are strings.
        /// </summary>
        [DataMember(Name = "transactionId")]
        public int TransactionId { get; set; }

        [DataMember(Name = "statusCode")]
        public string StatusCode { get; set; }

        [DataMember(Name = "audit")]
        public Audit Audit { get; set; }
    }
    #endregion

    #region Card Vault Post Requests
       
    /// <summary>
    /// XmlSerializer uses this derived type's XmlRoot, so the output is a request element holding
    /// the inherited username, password and command plus the token.
    /// </summary>
    [DataContract(Name = "request")]
    [XmlRoot("request")]
    public class PostAddRequest : VaultRequestBase
    {
        private const string COMMAND = "PostAddToVault";

        public PostAddRequest()
        {
            // Set here so a new instance already names its vault operation; the base class leaves
            // Command null.
            Command = COMMAND;
        }
        [DataMember(Name = "webPageToken")]
        [XmlElement("webPageToken")]
        public string WebPageToken { get; set; }
    }
    [DataContract(Name = "request")]
    [XmlRoot("request", Namespace ="")]
    public class PreAddRequest : VaultRequestBase
    {
        private const string COMMAND = "PreAddToVault";
        
        public PreAddRequest()
        {
            Command = COMMAND;
        }
        [DataMember(Name = "returnUrl")]
        [XmlElement("returnUrl")]
        public string ReturnUrl { get; set; }
        [DataMember(Name = "payerUniqueID")]
        [XmlElement("payerUniqueID")]
        public string PayerUniqueId { get; set; }
        /// <summary>
        /// With no Name, the JSON member is TransparentRedirect. EmitDefaultValue false drops it
        /// from JSON when it is 0, and DefaultValue(0) makes XmlSerializer omit the element when it
        /// is 0, so the field is only sent when its value is nonzero.
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        [XmlElement("transparentRedirect")]
        [System.ComponentModel.DefaultValue(0)]
        public int TransparentRedirect { get; set; }
        /// <summary>
        /// IsNullable false means a null user produces no element at all rather than an xsi:nil
        /// one.
        /// </summary>
        [DataMember(Name = "auditUsername", EmitDefaultValue = false , IsRequired = false)]
        [XmlElement("auditUsername", IsNullable =false)]
        public string AuditUser { get; set; }
    }
    #endregion
       
    #region Card Vault Responses
    /// <summary>
    /// Filled from the vault's XML reply; any element missing from the reply leaves its property
    /// null.
    /// </summary>
    [DataContract(Name = "response")]
    [XmlRoot("response")]
    public class VaultResponse
    {
        [XmlElement("result")]
        [DataMember(Name = "result")]
        public string Result { get; set; }

        [XmlElement("webPageToken", IsNullable = false)]
        [DataMember(Name = "webPageToken", EmitDefaultValue = false, IsRequired = false)]
        public string WebPageToken { get; set; }

        /// <summary>
        /// These XML element names are lowercase while the JSON names are camel case; XmlSerializer
        /// matches names case-sensitively, so the XML reply must spell errortype and errormessage
        /// exactly this way.
        /// </summary>
        [XmlElement("errortype", IsNullable = false)]
        [DataMember(Name = "errorType", EmitDefaultValue = false, IsRequired = false)]
        public string ErrorType { get; set; }

        [XmlElement("errormessage", IsNullable = false)]
        [DataMember(Name = "errorMessage", EmitDefaultValue = false, IsRequired = false)]
        public string ErrorMessage { get; set; }

        [XmlElement("saveResultCode", IsNullable = false)]
        [DataMember(Name = "saveResultCode", EmitDefaultValue = false, IsRequired = false)]
        public string SaveResultCode { get; set; }

        [XmlElement("saveResultDescription", IsNullable = false)]
        [DataMember(Name = "saveResultDescription", EmitDefaultValue = false, IsRequired = false)]
        public string SaveResultDescription { get; set; }

        [XmlElement("creditCardNumberMasked", IsNullable = false)]
        [DataMember(Name = "creditCardNumberMasked", EmitDefaultValue = false, IsRequired = false)]
        public string CreditCardNumberMasked { get; set; }

        [XmlElement("creditCardName", IsNullable = false)]
        [DataMember(Name = "creditCardName", EmitDefaultValue = false, IsRequired = false)]
        public string CreditCardName { get; set; }

        [XmlElement("creditCardExpiry", IsNullable = false)]
        [DataMember(Name = "creditCardExpiry", EmitDefaultValue = false, IsRequired = false)]
        public string CreditCardExpiry { get; set; }

        [XmlElement("creditCardType", IsNullable = false)]
        [DataMember(Name = "creditCardType", EmitDefaultValue = false, IsRequired = false)]
        public string CreditCardType { get; set; }
               

        [XmlElement("formErrorType", IsNullable = false)]
        [DataMember(Name = "formErrorType", EmitDefaultValue = false, IsRequired = false)]
        public string FormErrorType { get; set; }

        [XmlElement("formErrorMessage", IsNullable = false)]
        [DataMember(Name = "formErrorMessage", EmitDefaultValue = false, IsRequired = false)]
        public string FormErrorMessage { get; set; }
    }
    #endregion

    #region Base Classes
    /// <summary>
    /// Holds the credentials and the command shared by both vault requests; each derived type's own
    /// XmlRoot takes its place when it is serialized.
    /// </summary>
    [DataContract(Name = "request")]
    [XmlRoot("request")]
    public class VaultRequestBase
    {
        [DataMember(Name = "username")]
        [XmlElement("username")]
        public string Username { get; set; }
        [DataMember(Name = "password")]
        [XmlElement("password")]
        public string Password { get; set; }
        [DataMember(Name = "command")]
        [XmlElement("command")]
        public string Command { get; set; }
    }
    #endregion
}
