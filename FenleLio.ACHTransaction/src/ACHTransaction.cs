using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace FenleLio.ACHTransaction
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "https://ws.paymentsgateway.net/v1")]
    public class Transaction
    {

        private string accountTypeField;

        private string acctTRNField;

        private double amountField;

        private int attemptNumberField;

        private string billtoAddressField;

        private string billtoAddress2Field;

        private string billtoCityField;

        private string billtoCompanyNameField;

        private string billtoEmailAddressField;

        private string billtoFirstNameField;

        private string billtoLastNameField;

        private string billtoPhoneField;

        private string billtoPostalCodeField;

        private string billtoStateField;

        private string cardExpDateField;

        private string cardTypeField;

        private string cardholderNameField;

        private string checkNumberField;

        private string consumerIDField;

        private string consumerOrderIDField;

        private double convenienceFeeField;

        private double convenienceFeePrincipalField;

        private string debitCreditField;

        private string enteredByField;

        private string entryClassCodeField;

        private string entryDescriptionField;

        private string iPAddressField;

        private string itemDescriptionField;

        private LineItem[] lineItemsField;

        private string merchantData1Field;

        private string merchantData2Field;

        private string merchantData3Field;

        private string merchantData4Field;

        private string merchantData5Field;

        private string merchantData6Field;

        private string merchantData7Field;

        private string merchantData8Field;

        private string merchantData9Field;

        private int merchantIDField;

        private System.DateTime originationDateField;

        private TransactionResponse responseField;

        private double salesTaxAmountField;

        private double serviceFeeField;

        private double serviceFeePrincipalField;

        private string shiptoAddressField;

        private string shiptoAddress2Field;

        private string shiptoCityField;

        private double shiptoFreightAmountField;

        private string shiptoNameField;

        private string shiptoPostalCodeField;

        private string shiptoStateField;

        private double totalAmountField;

        private string transactionIDField;

        private System.DateTime tsCreatedField;

        private System.DateTime updatedDateField;

        private string userDefinedField;

        private string walletIDField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string AccountType
        {
            get
            {
                return this.accountTypeField;
            }
            set
            {
                this.accountTypeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string AcctTRN
        {
            get
            {
                return this.acctTRNField;
            }
            set
            {
                this.acctTRNField = value;
            }
        }

        /// <remarks/>
        public double Amount
        {
            get
            {
                return this.amountField;
            }
            set
            {
                this.amountField = value;
            }
        }

        /// <remarks/>
        public int AttemptNumber
        {
            get
            {
                return this.attemptNumberField;
            }
            set
            {
                this.attemptNumberField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string BilltoAddress
        {
            get
            {
                return this.billtoAddressField;
            }
            set
            {
                this.billtoAddressField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string BilltoAddress2
        {
            get
            {
                return this.billtoAddress2Field;
            }
            set
            {
                this.billtoAddress2Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string BilltoCity
        {
            get
            {
                return this.billtoCityField;
            }
            set
            {
                this.billtoCityField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string BilltoCompanyName
        {
            get
            {
                return this.billtoCompanyNameField;
            }
            set
            {
                this.billtoCompanyNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string BilltoEmailAddress
        {
            get
            {
                return this.billtoEmailAddressField;
            }
            set
            {
                this.billtoEmailAddressField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string BilltoFirstName
        {
            get
            {
                return this.billtoFirstNameField;
            }
            set
            {
                this.billtoFirstNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string BilltoLastName
        {
            get
            {
                return this.billtoLastNameField;
            }
            set
            {
                this.billtoLastNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string BilltoPhone
        {
            get
            {
                return this.billtoPhoneField;
            }
            set
            {
                this.billtoPhoneField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string BilltoPostalCode
        {
            get
            {
                return this.billtoPostalCodeField;
            }
            set
            {
                this.billtoPostalCodeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string BilltoState
        {
            get
            {
                return this.billtoStateField;
            }
            set
            {
                this.billtoStateField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string CardExpDate
        {
            get
            {
                return this.cardExpDateField;
            }
            set
            {
                this.cardExpDateField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string CardType
        {
            get
            {
                return this.cardTypeField;
            }
            set
            {
                this.cardTypeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string CardholderName
        {
            get
            {
                return this.cardholderNameField;
            }
            set
            {
                this.cardholderNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string CheckNumber
        {
            get
            {
                return this.checkNumberField;
            }
            set
            {
                this.checkNumberField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string ConsumerID
        {
            get
            {
                return this.consumerIDField;
            }
            set
            {
                this.consumerIDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string ConsumerOrderID
        {
            get
            {
                return this.consumerOrderIDField;
            }
            set
            {
                this.consumerOrderIDField = value;
            }
        }

        /// <remarks/>
        public double ConvenienceFee
        {
            get
            {
                return this.convenienceFeeField;
            }
            set
            {
                this.convenienceFeeField = value;
            }
        }

        /// <remarks/>
        public double ConvenienceFeePrincipal
        {
            get
            {
                return this.convenienceFeePrincipalField;
            }
            set
            {
                this.convenienceFeePrincipalField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string DebitCredit
        {
            get
            {
                return this.debitCreditField;
            }
            set
            {
                this.debitCreditField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string EnteredBy
        {
            get
            {
                return this.enteredByField;
            }
            set
            {
                this.enteredByField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string EntryClassCode
        {
            get
            {
                return this.entryClassCodeField;
            }
            set
            {
                this.entryClassCodeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string EntryDescription
        {
            get
            {
                return this.entryDescriptionField;
            }
            set
            {
                this.entryDescriptionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string IPAddress
        {
            get
            {
                return this.iPAddressField;
            }
            set
            {
                this.iPAddressField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string ItemDescription
        {
            get
            {
                return this.itemDescriptionField;
            }
            set
            {
                this.itemDescriptionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable = true)]
        public LineItem[] LineItems
        {
            get
            {
                return this.lineItemsField;
            }
            set
            {
                this.lineItemsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string MerchantData1
        {
            get
            {
                return this.merchantData1Field;
            }
            set
            {
                this.merchantData1Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string MerchantData2
        {
            get
            {
                return this.merchantData2Field;
            }
            set
            {
                this.merchantData2Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string MerchantData3
        {
            get
            {
                return this.merchantData3Field;
            }
            set
            {
                this.merchantData3Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string MerchantData4
        {
            get
            {
                return this.merchantData4Field;
            }
            set
            {
                this.merchantData4Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string MerchantData5
        {
            get
            {
                return this.merchantData5Field;
            }
            set
            {
                this.merchantData5Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string MerchantData6
        {
            get
            {
                return this.merchantData6Field;
            }
            set
            {
                this.merchantData6Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string MerchantData7
        {
            get
            {
                return this.merchantData7Field;
            }
            set
            {
                this.merchantData7Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string MerchantData8
        {
            get
            {
                return this.merchantData8Field;
            }
            set
            {
                this.merchantData8Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string MerchantData9
        {
            get
            {
                return this.merchantData9Field;
            }
            set
            {
                this.merchantData9Field = value;
            }
        }

        /// <remarks/>
        public int MerchantID
        {
            get
            {
                return this.merchantIDField;
            }
            set
            {
                this.merchantIDField = value;
            }
        }

        /// <remarks/>
        public System.DateTime OriginationDate
        {
            get
            {
                return this.originationDateField;
            }
            set
            {
                this.originationDateField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public TransactionResponse Response
        {
            get
            {
                return this.responseField;
            }
            set
            {
                this.responseField = value;
            }
        }

        /// <remarks/>
        public double SalesTaxAmount
        {
            get
            {
                return this.salesTaxAmountField;
            }
            set
            {
                this.salesTaxAmountField = value;
            }
        }

        /// <remarks/>
        public double ServiceFee
        {
            get
            {
                return this.serviceFeeField;
            }
            set
            {
                this.serviceFeeField = value;
            }
        }

        /// <remarks/>
        public double ServiceFeePrincipal
        {
            get
            {
                return this.serviceFeePrincipalField;
            }
            set
            {
                this.serviceFeePrincipalField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string ShiptoAddress
        {
            get
            {
                return this.shiptoAddressField;
            }
            set
            {
                this.shiptoAddressField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string ShiptoAddress2
        {
            get
            {
                return this.shiptoAddress2Field;
            }
            set
            {
                this.shiptoAddress2Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string ShiptoCity
        {
            get
            {
                return this.shiptoCityField;
            }
            set
            {
                this.shiptoCityField = value;
            }
        }

        /// <remarks/>
        public double ShiptoFreightAmount
        {
            get
            {
                return this.shiptoFreightAmountField;
            }
            set
            {
                this.shiptoFreightAmountField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string ShiptoName
        {
            get
            {
                return this.shiptoNameField;
            }
            set
            {
                this.shiptoNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string ShiptoPostalCode
        {
            get
            {
                return this.shiptoPostalCodeField;
            }
            set
            {
                this.shiptoPostalCodeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string ShiptoState
        {
            get
            {
                return this.shiptoStateField;
            }
            set
            {
                this.shiptoStateField = value;
            }
        }

        /// <remarks/>
        public double TotalAmount
        {
            get
            {
                return this.totalAmountField;
            }
            set
            {
                this.totalAmountField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string TransactionID
        {
            get
            {
                return this.transactionIDField;
            }
            set
            {
                this.transactionIDField = value;
            }
        }

        /// <remarks/>
        public System.DateTime TsCreated
        {
            get
            {
                return this.tsCreatedField;
            }
            set
            {
                this.tsCreatedField = value;
            }
        }

        /// <remarks/>
        public System.DateTime UpdatedDate
        {
            get
            {
                return this.updatedDateField;
            }
            set
            {
                this.updatedDateField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string UserDefined
        {
            get
            {
                return this.userDefinedField;
            }
            set
            {
                this.userDefinedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string WalletID
        {
            get
            {
                return this.walletIDField;
            }
            set
            {
                this.walletIDField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "https://ws.paymentsgateway.net/v1")]
    public class LineItem
    {

        private string headersField;

        private string itemsField;

        /// <remarks/>
        public string Headers
        {
            get
            {
                return this.headersField;
            }
            set
            {
                this.headersField = value;
            }
        }

        /// <remarks/>
        public string Items
        {
            get
            {
                return this.itemsField;
            }
            set
            {
                this.itemsField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "https://ws.paymentsgateway.net/v1")]
    public class TransactionResponse
    {

        private string authCodeField;

        private string avsResultField;

        private string last4Field;

        private int merchantClientIDField;

        private string preauthCodeField;

        private string preauthDescriptionField;

        private string preauthNegReportField;

        private string preauthResultField;

        private string responseCodeField;

        private string responseDescriptionField;

        private string responseTypeField;

        private string statusField;

        private string transactionIDField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string AuthCode
        {
            get
            {
                return this.authCodeField;
            }
            set
            {
                this.authCodeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string AvsResult
        {
            get
            {
                return this.avsResultField;
            }
            set
            {
                this.avsResultField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string Last4
        {
            get
            {
                return this.last4Field;
            }
            set
            {
                this.last4Field = value;
            }
        }

        /// <remarks/>
        public int MerchantClientID
        {
            get
            {
                return this.merchantClientIDField;
            }
            set
            {
                this.merchantClientIDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string PreauthCode
        {
            get
            {
                return this.preauthCodeField;
            }
            set
            {
                this.preauthCodeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string PreauthDescription
        {
            get
            {
                return this.preauthDescriptionField;
            }
            set
            {
                this.preauthDescriptionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string PreauthNegReport
        {
            get
            {
                return this.preauthNegReportField;
            }
            set
            {
                this.preauthNegReportField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string PreauthResult
        {
            get
            {
                return this.preauthResultField;
            }
            set
            {
                this.preauthResultField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string ResponseCode
        {
            get
            {
                return this.responseCodeField;
            }
            set
            {
                this.responseCodeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string ResponseDescription
        {
            get
            {
                return this.responseDescriptionField;
            }
            set
            {
                this.responseDescriptionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string ResponseType
        {
            get
            {
                return this.responseTypeField;
            }
            set
            {
                this.responseTypeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string Status
        {
            get
            {
                return this.statusField;
            }
            set
            {
                this.statusField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string TransactionID
        {
            get
            {
                return this.transactionIDField;
            }
            set
            {
                this.transactionIDField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "https://ws.paymentsgateway.net/v1")]
    public class TransactionSummary
    {

        private System.DateTime tsCreatedField;

        private int merchantIDField;

        private string statusField;

        private string last4Field;

        private string billToFirstNameField;

        private string billToLastNameField;

        private string billToCompanyNameField;

        private string debitCreditField;

        private decimal amountField;

        private decimal convenienceFeePrincipalField;

        private string consumerOrderIDField;

        private string consumerIDField;

        private string enteredByField;

        private string cardTypeField;

        private string transactionIDField;

        private string responseCodeField;

        private string authCodeField;

        private decimal serviceFeePrincipalField;

        private decimal totalAmountField;

        private string walletIDField;

        private int merchantClientIDField;

        private short transactionTypeField;

        /// <remarks/>
        public System.DateTime TsCreated
        {
            get
            {
                return this.tsCreatedField;
            }
            set
            {
                this.tsCreatedField = value;
            }
        }

        /// <remarks/>
        public int MerchantID
        {
            get
            {
                return this.merchantIDField;
            }
            set
            {
                this.merchantIDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string Status
        {
            get
            {
                return this.statusField;
            }
            set
            {
                this.statusField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string Last4
        {
            get
            {
                return this.last4Field;
            }
            set
            {
                this.last4Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string BillToFirstName
        {
            get
            {
                return this.billToFirstNameField;
            }
            set
            {
                this.billToFirstNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string BillToLastName
        {
            get
            {
                return this.billToLastNameField;
            }
            set
            {
                this.billToLastNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string BillToCompanyName
        {
            get
            {
                return this.billToCompanyNameField;
            }
            set
            {
                this.billToCompanyNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string DebitCredit
        {
            get
            {
                return this.debitCreditField;
            }
            set
            {
                this.debitCreditField = value;
            }
        }

        /// <remarks/>
        public decimal Amount
        {
            get
            {
                return this.amountField;
            }
            set
            {
                this.amountField = value;
            }
        }

        /// <remarks/>
        public decimal ConvenienceFeePrincipal
        {
            get
            {
                return this.convenienceFeePrincipalField;
            }
            set
            {
                this.convenienceFeePrincipalField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string ConsumerOrderID
        {
            get
            {
                return this.consumerOrderIDField;
            }
            set
            {
                this.consumerOrderIDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string ConsumerID
        {
            get
            {
                return this.consumerIDField;
            }
            set
            {
                this.consumerIDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string EnteredBy
        {
            get
            {
                return this.enteredByField;
            }
            set
            {
                this.enteredByField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string CardType
        {
            get
            {
                return this.cardTypeField;
            }
            set
            {
                this.cardTypeField = value;
            }
        }

        /// <remarks/>
        public string TransactionID
        {
            get
            {
                return this.transactionIDField;
            }
            set
            {
                this.transactionIDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string ResponseCode
        {
            get
            {
                return this.responseCodeField;
            }
            set
            {
                this.responseCodeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string AuthCode
        {
            get
            {
                return this.authCodeField;
            }
            set
            {
                this.authCodeField = value;
            }
        }

        /// <remarks/>
        public decimal ServiceFeePrincipal
        {
            get
            {
                return this.serviceFeePrincipalField;
            }
            set
            {
                this.serviceFeePrincipalField = value;
            }
        }

        /// <remarks/>
        public decimal TotalAmount
        {
            get
            {
                return this.totalAmountField;
            }
            set
            {
                this.totalAmountField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string WalletID
        {
            get
            {
                return this.walletIDField;
            }
            set
            {
                this.walletIDField = value;
            }
        }

        /// <remarks/>
        public int MerchantClientID
        {
            get
            {
                return this.merchantClientIDField;
            }
            set
            {
                this.merchantClientIDField = value;
            }
        }

        /// <remarks/>
        public short TransactionType
        {
            get
            {
                return this.transactionTypeField;
            }
            set
            {
                this.transactionTypeField = value;
            }
        }
    }


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "https://ws.paymentsgateway.net/v1")]
    public class TransactionSearchFilter
    {

        private TransactionColumn fieldNameField;

        private CompareOperators compareOperatorField;

        private SearchOperator searchOperatorField;

        private string searchTextField;

        /// <remarks/>
        public TransactionColumn FieldName
        {
            get
            {
                return this.fieldNameField;
            }
            set
            {
                this.fieldNameField = value;
            }
        }

        /// <remarks/>
        public CompareOperators CompareOperator
        {
            get
            {
                return this.compareOperatorField;
            }
            set
            {
                this.compareOperatorField = value;
            }
        }

        /// <remarks/>
        public SearchOperator SearchOperator
        {
            get
            {
                return this.searchOperatorField;
            }
            set
            {
                this.searchOperatorField = value;
            }
        }

        /// <remarks/>
        public string SearchText
        {
            get
            {
                return this.searchTextField;
            }
            set
            {
                this.searchTextField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "https://ws.paymentsgateway.net/v1")]
    public class Page
    {

        private int pageSizeField;

        private int pageIndexField;

        private TransactionColumn sortByField;

        private SortDirection sortDirectionField;

        /// <remarks/>
        public int PageSize
        {
            get
            {
                return this.pageSizeField;
            }
            set
            {
                this.pageSizeField = value;
            }
        }

        /// <remarks/>
        public int PageIndex
        {
            get
            {
                return this.pageIndexField;
            }
            set
            {
                this.pageIndexField = value;
            }
        }

        /// <remarks/>
        public TransactionColumn SortBy
        {
            get
            {
                return this.sortByField;
            }
            set
            {
                this.sortByField = value;
            }
        }

        /// <remarks/>
        public SortDirection SortDirection
        {
            get
            {
                return this.sortDirectionField;
            }
            set
            {
                this.sortDirectionField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "https://ws.paymentsgateway.net/v1")]
    public class SettleSummary
    {

        private double convFeeAmountField;

        private double convFeeAmountFundedField;

        private int countField;

        private string entryTypeField;

        private string fundingTypeField;

        private int merchantIDField;

        private string responseCodeField;

        private double serviceFeeAmountField;

        private double serviceFeeAmountFundedField;

        private System.DateTime settleDateField;

        private double totalAmountField;

        private double totalAmountFundedField;

        private string transactionTypeField;

        /// <remarks/>
        public double ConvFeeAmount
        {
            get
            {
                return this.convFeeAmountField;
            }
            set
            {
                this.convFeeAmountField = value;
            }
        }

        /// <remarks/>
        public double ConvFeeAmountFunded
        {
            get
            {
                return this.convFeeAmountFundedField;
            }
            set
            {
                this.convFeeAmountFundedField = value;
            }
        }

        /// <remarks/>
        public int Count
        {
            get
            {
                return this.countField;
            }
            set
            {
                this.countField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string EntryType
        {
            get
            {
                return this.entryTypeField;
            }
            set
            {
                this.entryTypeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string FundingType
        {
            get
            {
                return this.fundingTypeField;
            }
            set
            {
                this.fundingTypeField = value;
            }
        }

        /// <remarks/>
        public int MerchantID
        {
            get
            {
                return this.merchantIDField;
            }
            set
            {
                this.merchantIDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string ResponseCode
        {
            get
            {
                return this.responseCodeField;
            }
            set
            {
                this.responseCodeField = value;
            }
        }

        /// <remarks/>
        public double ServiceFeeAmount
        {
            get
            {
                return this.serviceFeeAmountField;
            }
            set
            {
                this.serviceFeeAmountField = value;
            }
        }

        /// <remarks/>
        public double ServiceFeeAmountFunded
        {
            get
            {
                return this.serviceFeeAmountFundedField;
            }
            set
            {
                this.serviceFeeAmountFundedField = value;
            }
        }

        /// <remarks/>
        public System.DateTime SettleDate
        {
            get
            {
                return this.settleDateField;
            }
            set
            {
                this.settleDateField = value;
            }
        }

        /// <remarks/>
        public double TotalAmount
        {
            get
            {
                return this.totalAmountField;
            }
            set
            {
                this.totalAmountField = value;
            }
        }

        /// <remarks/>
        public double TotalAmountFunded
        {
            get
            {
                return this.totalAmountFundedField;
            }
            set
            {
                this.totalAmountFundedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string TransactionType
        {
            get
            {
                return this.transactionTypeField;
            }
            set
            {
                this.transactionTypeField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "https://ws.paymentsgateway.net/v1")]
    public class OriginationSummary
    {

        private double convFeeAmountField;

        private int countField;

        private System.DateTime dateSumField;

        private string entryTypeField;

        private int merchantIDField;

        private double serviceFeeAmountField;

        private string statusField;

        private double totalAmountField;

        private int transactionTypeField;

        /// <remarks/>
        public double ConvFeeAmount
        {
            get
            {
                return this.convFeeAmountField;
            }
            set
            {
                this.convFeeAmountField = value;
            }
        }

        /// <remarks/>
        public int Count
        {
            get
            {
                return this.countField;
            }
            set
            {
                this.countField = value;
            }
        }

        /// <remarks/>
        public System.DateTime DateSum
        {
            get
            {
                return this.dateSumField;
            }
            set
            {
                this.dateSumField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string EntryType
        {
            get
            {
                return this.entryTypeField;
            }
            set
            {
                this.entryTypeField = value;
            }
        }

        /// <remarks/>
        public int MerchantID
        {
            get
            {
                return this.merchantIDField;
            }
            set
            {
                this.merchantIDField = value;
            }
        }

        /// <remarks/>
        public double ServiceFeeAmount
        {
            get
            {
                return this.serviceFeeAmountField;
            }
            set
            {
                this.serviceFeeAmountField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string Status
        {
            get
            {
                return this.statusField;
            }
            set
            {
                this.statusField = value;
            }
        }

        /// <remarks/>
        public double TotalAmount
        {
            get
            {
                return this.totalAmountField;
            }
            set
            {
                this.totalAmountField = value;
            }
        }

        /// <remarks/>
        public int TransactionType
        {
            get
            {
                return this.transactionTypeField;
            }
            set
            {
                this.transactionTypeField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "https://ws.paymentsgateway.net/v1")]
    public class ReceivedSummary
    {

        private string codeField;

        private double convFeeAmountField;

        private int countField;

        private System.DateTime dateSumField;

        private string entryTypeField;

        private int merchantIDField;

        private double serviceFeeAmountField;

        private string statusField;

        private double totalAmountField;

        private int transactionTypeField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string Code
        {
            get
            {
                return this.codeField;
            }
            set
            {
                this.codeField = value;
            }
        }

        /// <remarks/>
        public double ConvFeeAmount
        {
            get
            {
                return this.convFeeAmountField;
            }
            set
            {
                this.convFeeAmountField = value;
            }
        }

        /// <remarks/>
        public int Count
        {
            get
            {
                return this.countField;
            }
            set
            {
                this.countField = value;
            }
        }

        /// <remarks/>
        public System.DateTime DateSum
        {
            get
            {
                return this.dateSumField;
            }
            set
            {
                this.dateSumField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string EntryType
        {
            get
            {
                return this.entryTypeField;
            }
            set
            {
                this.entryTypeField = value;
            }
        }

        /// <remarks/>
        public int MerchantID
        {
            get
            {
                return this.merchantIDField;
            }
            set
            {
                this.merchantIDField = value;
            }
        }

        /// <remarks/>
        public double ServiceFeeAmount
        {
            get
            {
                return this.serviceFeeAmountField;
            }
            set
            {
                this.serviceFeeAmountField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string Status
        {
            get
            {
                return this.statusField;
            }
            set
            {
                this.statusField = value;
            }
        }

        /// <remarks/>
        public double TotalAmount
        {
            get
            {
                return this.totalAmountField;
            }
            set
            {
                this.totalAmountField = value;
            }
        }

        /// <remarks/>
        public int TransactionType
        {
            get
            {
                return this.transactionTypeField;
            }
            set
            {
                this.transactionTypeField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "https://ws.paymentsgateway.net/v1")]
    public class Range
    {

        private string merchantIDsField;

        private System.DateTime startDateField;

        private System.DateTime endDateField;

        private bool childMIDField;

        private System.Nullable<EntryType> entryTypeField;

        private bool entryTypeFieldSpecified;

        private System.Nullable<TransactionType> transactionTypeField;

        private bool transactionTypeFieldSpecified;

        /// <remarks/>
        public string MerchantIDs
        {
            get
            {
                return this.merchantIDsField;
            }
            set
            {
                this.merchantIDsField = value;
            }
        }

        /// <remarks/>
        public System.DateTime StartDate
        {
            get
            {
                return this.startDateField;
            }
            set
            {
                this.startDateField = value;
            }
        }

        /// <remarks/>
        public System.DateTime EndDate
        {
            get
            {
                return this.endDateField;
            }
            set
            {
                this.endDateField = value;
            }
        }

        /// <remarks/>
        public bool ChildMID
        {
            get
            {
                return this.childMIDField;
            }
            set
            {
                this.childMIDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.Nullable<EntryType> EntryType
        {
            get
            {
                return this.entryTypeField;
            }
            set
            {
                this.entryTypeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EntryTypeSpecified
        {
            get
            {
                return this.entryTypeFieldSpecified;
            }
            set
            {
                this.entryTypeFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.Nullable<TransactionType> TransactionType
        {
            get
            {
                return this.transactionTypeField;
            }
            set
            {
                this.transactionTypeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TransactionTypeSpecified
        {
            get
            {
                return this.transactionTypeFieldSpecified;
            }
            set
            {
                this.transactionTypeFieldSpecified = value;
            }
        }
    }
}
