namespace PaymentProcessing.IntegraPay.IntegraPayService
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="IntegraPayService.IPayLinkService")]
    public interface IPayLinkService
    {
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/ScheduleTransactionWithAutoCreatePayer", ReplyAction="http://tempuri.org/IPayLinkService/ScheduleTransactionWithAutoCreatePayerResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.DuplicateTransactionFault), Action="DuplicateTransactionFault", Name="DuplicateTransactionFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.TooManyTransactionsFault), Action="TooManyTransactionsFault", Name="TooManyTransactionsFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.NoExistingAccountDetailsFault), Action="NoExistingAccountDetailsFault", Name="NoExistingAccountDetailsFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        void ScheduleTransactionWithAutoCreatePayer(string username, string password, string payerUniqueID, string payerDisplayID, string payerLastName, string payerFirstName, string payerAddressLine1, string payerAddressLine2, string payerAddressSuburb, string payerAddressState, string payerAddressPostCode, string payerAddressCountry, string payerEmail, string payerPhone, string payerMobileNumber, string paymentMethod, bool useExistingPaymentDetails, string bankAccountBsb, string bankAccountNumber, string bankAccountName, string creditCardNumber, string creditCardExpiryDate, string creditCardName, string transactionID, string transactionDebitDate, long transactionDebitAmountInCents, bool sendRejectionNotificationSms, bool sendRejectionNotificationEmail, System.Collections.Generic.Dictionary<object, object> extraInfoList, string auditUsername);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/GetNewStatusUpdates", ReplyAction="http://tempuri.org/IPayLinkService/GetNewStatusUpdatesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="ArgumentMissingFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArguementMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        System.Data.DataSet GetNewStatusUpdates(string username, string password);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/GetNewStatusUpdatesString", ReplyAction="http://tempuri.org/IPayLinkService/GetNewStatusUpdatesStringResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="ArgumentMissingFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArguementMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        string GetNewStatusUpdatesString(string username, string password);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/GetNewStatusUpdatesXml", ReplyAction="http://tempuri.org/IPayLinkService/GetNewStatusUpdatesXmlResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="ArgumentMissingFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArguementMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        string GetNewStatusUpdatesXml(string username, string password);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/GetNewStatusUpdatesByStatus", ReplyAction="http://tempuri.org/IPayLinkService/GetNewStatusUpdatesByStatusResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="ArgumentMissingFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArguementMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        System.Data.DataSet GetNewStatusUpdatesByStatus(string username, string password, string transactionStatus);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/GetNewStatusUpdatesByStatusXml", ReplyAction="http://tempuri.org/IPayLinkService/GetNewStatusUpdatesByStatusXmlResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="ArgumentMissingFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArguementMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        string GetNewStatusUpdatesByStatusXml(string username, string password, string transactionStatus);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/SetNewStatusUpdateAsReceived", ReplyAction="http://tempuri.org/IPayLinkService/SetNewStatusUpdateAsReceivedResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.TransactionNotFoundFault), Action="TransactionNotFoundFault", Name="TransactionNotFoundFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        void SetNewStatusUpdateAsReceived(string username, string password, string transactionID, string transactionStatus);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/ImmediateCreditCardTransaction", ReplyAction="http://tempuri.org/IPayLinkService/ImmediateCreditCardTransactionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.DuplicateTransactionFault), Action="DuplicateTransactionFault", Name="DuplicateTransactionFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        void ImmediateCreditCardTransaction(string username, string password, string payerUniqueID, string transactionID, string transactionDescription, string creditCardNumber, string creditCardExpiryDate, string creditCardCcv, string creditCardName, long transactionAmountInCents, string auditUsername, ref string resultID, ref int resultRejectionTypeID, ref string resultDescription, ref string resultBankReceiptID, ref string resultBankSettlementDate);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/CheckService", ReplyAction="http://tempuri.org/IPayLinkService/CheckServiceResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="ArgumentMissingFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArguementMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        string CheckService(string username, string password);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/ImmediateCreditCardTransactionFullReg", ReplyAction="http://tempuri.org/IPayLinkService/ImmediateCreditCardTransactionFullRegResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.DuplicateTransactionFault), Action="DuplicateTransactionFault", Name="DuplicateTransactionFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.TooManyTransactionsFault), Action="TooManyTransactionsFault", Name="TooManyTransactionsFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.NoExistingAccountDetailsFault), Action="NoExistingAccountDetailsFault", Name="NoExistingAccountDetailsFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        void ImmediateCreditCardTransactionFullReg(string username, string password, string payerUniqueID, string payerDisplayID, string payerFirstName, string payerLastName, string payerEmail, string payerPhoneMobile, string payerPhoneHome, string payerAddressStreet1, string payerAddressStreet2, string payerAddressSuburb, string payerAddressState, string payerAddressPostCode, string payerAddressCountry, string inventoryID, string transactionID, string transactionDescription, string creditCardNumber, string creditCardExpiryDate, string creditCardCcv, string creditCardName, long transactionAmountInCents, string auditUsername, ref string resultID, ref int resultRejectionTypeID, ref string resultDescription, ref string resultBankReceiptID, ref string resultBankSettlementDate);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/ImmediateCreditCardTransactionFullPayerInfo", ReplyAction="http://tempuri.org/IPayLinkService/ImmediateCreditCardTransactionFullPayerInfoRespo" +
            "nse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.DuplicateTransactionFault), Action="DuplicateTransactionFault", Name="DuplicateTransactionFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        void ImmediateCreditCardTransactionFullPayerInfo(string username, string password, string payerUniqueID, string transactionID, string transactionDescription, string creditCardNumber, string creditCardExpiryDate, string creditCardCcv, string creditCardName, long transactionAmountInCents, string payerFirstName, string payerLastName, string payerAddressStreet, string payerAddressSuburb, string payerAddressState, string payerAddressPostCode, string payerAddressCountry, string payerEmail, string payerPhone, string payerMobile, string payerExtraInfo, string auditUsername, ref string resultID, ref int resultRejectionTypeID, ref string resultDescription, ref string resultBankReceiptID, ref string resultBankSettlementDate);

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/RefundTransaction", ReplyAction="http://tempuri.org/IPayLinkService/RefundTransactionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.TransactionNotFoundFault), Action="TransactionNotFoundFault", Name="TransactionNotFoundFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.TransactionNotValidFault), Action="TransactionNotValidFault", Name="TransactionNotValidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.RefundFailedFault), Action="RefundFailedFault", Name="RefundFailedFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        void RefundTransaction(string username, string password, string transactionID, string auditUsername);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/PayerSave", ReplyAction="http://tempuri.org/IPayLinkService/PayerSaveResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.TransactionNotValidFault), Action="TransactionNotValidFault", Name="TransactionNotValidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.PayerNotFoundFault), Action="PayerNotFoundFault", Name="PayerNotFoundFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        string PayerSave(string username, string password, string payerUniqueID, string payerDisplayID, string payerLastName, string payerFirstName, string dateOfBirth, string payerAddressLine1, string payerAddressLine2, string payerAddressSuburb, string payerAddressState, string payerAddressPostCode, string payerAddressCountry, string payerEmail, string payerPhone, string payerMobileNumber, string contractStartDate, string sendRejectionNotificationSms, string sendRejectionNotificationEmail, string salespersonUsername, string identificationType, string identificationNumber, string extraInfo, string auditUsername);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/PayerSavePaymentMethod", ReplyAction="http://tempuri.org/IPayLinkService/PayerSavePaymentMethodResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.PayerNotFoundFault), Action="PayerNotFoundFault", Name="PayerNotFoundFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        void PayerSavePaymentMethod(string username, string password, string payerUniqueID, string paymentMethod, string bankAccountBsb, string bankAccountNumber, string bankAccountName, string bankAccountType, string creditCardNumber, string creditCardExpiryDate, string creditCardName, string auditUsername);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/PayerChangeStatus", ReplyAction="http://tempuri.org/IPayLinkService/PayerChangeStatusResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.PayerNotFoundFault), Action="PayerNotFoundFault", Name="PayerNotFoundFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.RestrictedDueToPayerStatusFault), Action="RestrictedDueToPayerStatusFault", Name="RestrictedDueToPayerStatusFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        void PayerChangeStatus(string username, string password, string payerUniqueID, string newStatus, string statusChangeDate, string auditUsername);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/PayerSearch", ReplyAction="http://tempuri.org/IPayLinkService/PayerSearchResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        System.Data.DataSet PayerSearch(string username, string password, string searchType, string payerUniqueID, string payerDisplayID, string payerLastName, string payerFirstName, string payerStatusID, string paymentMethod, string bankAccountBsb, string bankAccountNumber, string creditCardNumberFirst4Digits, string creditCardNumberLast3Digits, string creditCardExpiryDateFrom, string creditCardExpiryDateTo, string creditCardType, string addressSuburb, string addressState, string addressPostcode, string createdDateFrom, string createdDateTo, string firstTransactionDateFrom, string firstTransactionDateTo, string lastTransactionDateFrom, string lastTransactionDateTo, string lastTransactionStatus, string nextTransactionDateFrom, string nextTransactionDateTo, string totalTransactionAttemptsFrom, string totalTransactionAttemptsTo, string totalTransactionAttemptsAmountFrom, string totalTransactionAttemptsAmountTo, string totalSuccessfulTransactionsFrom, string totalSuccessfulTransactionsTo, string totalSuccessfulTransactionsAmountFrom, string totalSuccessfulTransactionsAmountTo, string totalRejectedTransactionsFrom, string totalRejectedTransactionsTo, string totalRejectedTransactionsAmountFrom, string totalRejectedTransactionsAmountTo, string totalConsecutiveRejectedTransactions, string auditUsername);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/PayerSearchXml", ReplyAction="http://tempuri.org/IPayLinkService/PayerSearchXmlResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        string PayerSearchXml(string username, string password, string searchType, string payerUniqueID, string payerDisplayID, string payerLastName, string payerFirstName, string payerStatusID, string paymentMethod, string bankAccountBsb, string bankAccountNumber, string creditCardNumberFirst4Digits, string creditCardNumberLast3Digits, string creditCardExpiryDateFrom, string creditCardExpiryDateTo, string creditCardType, string addressSuburb, string addressState, string addressPostcode, string createdDateFrom, string createdDateTo, string firstTransactionDateFrom, string firstTransactionDateTo, string lastTransactionDateFrom, string lastTransactionDateTo, string lastTransactionStatus, string nextTransactionDateFrom, string nextTransactionDateTo, string totalTransactionAttemptsFrom, string totalTransactionAttemptsTo, string totalTransactionAttemptsAmountFrom, string totalTransactionAttemptsAmountTo, string totalSuccessfulTransactionsFrom, string totalSuccessfulTransactionsTo, string totalSuccessfulTransactionsAmountFrom, string totalSuccessfulTransactionsAmountTo, string totalRejectedTransactionsFrom, string totalRejectedTransactionsTo, string totalRejectedTransactionsAmountFrom, string totalRejectedTransactionsAmountTo, string totalConsecutiveRejectedTransactions, string auditUsername);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/ScheduleGenerate", ReplyAction="http://tempuri.org/IPayLinkService/ScheduleGenerateResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.PayerNotFoundFault), Action="PayerNotFoundFault", Name="PayerNotFoundFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.RestrictedDueToPayerStatusFault), Action="RestrictedDueToPayerStatusFault", Name="RestrictedDueToPayerStatusFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        void ScheduleGenerate(string username, string password, string payerUniqueID, string scheduleType, long transactionAmountInCents, string frequency, int frequencyDay, long limitToTransactionCount, long limitToTransactionTotalInCents, string scheduleTemplateID, string startDate, bool removeAllPaymentsBeforeStartDate, string scheduleID, string auditUsername);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/ScheduleSinglePayment", ReplyAction="http://tempuri.org/IPayLinkService/ScheduleSinglePaymentResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.PayerNotFoundFault), Action="PayerNotFoundFault", Name="PayerNotFoundFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.RestrictedDueToPayerStatusFault), Action="RestrictedDueToPayerStatusFault", Name="RestrictedDueToPayerStatusFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.TooManyTransactionsFault), Action="TooManyTransactionsFault", Name="TooManyTransactionsFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        void ScheduleSinglePayment(string username, string password, string payerUniqueID, string debitDate, long transactionAmountInCents, string transactionID, string scheduleID, string auditUsername);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/ScheduleRemoveSinglePayment", ReplyAction="http://tempuri.org/IPayLinkService/ScheduleRemoveSinglePaymentResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.PayerNotFoundFault), Action="PayerNotFoundFault", Name="PayerNotFoundFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.TransactionNotFoundFault), Action="TransactionNotFoundFault", Name="TransactionNotFoundFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.RestrictedDueToPayerStatusFault), Action="RestrictedDueToPayerStatusFault", Name="RestrictedDueToPayerStatusFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        void ScheduleRemoveSinglePayment(string username, string password, string payerUniqueID, string debitDate, string transactionAmountInCents, string transactionID, string scheduleID, string auditUsername);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/ScheduleChangeAmounts", ReplyAction="http://tempuri.org/IPayLinkService/ScheduleChangeAmountsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.PayerNotFoundFault), Action="PayerNotFoundFault", Name="PayerNotFoundFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.RestrictedDueToPayerStatusFault), Action="RestrictedDueToPayerStatusFault", Name="RestrictedDueToPayerStatusFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        void ScheduleChangeAmounts(string username, string password, string payerUniqueID, string changeDate, bool changeAllFromChangeDate, string transactionID, string scheduleID, long newTransactionAmountInCents, string auditUsername);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/ScheduleSearch", ReplyAction="http://tempuri.org/IPayLinkService/ScheduleSearchResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        System.Data.DataSet ScheduleSearch(string username, string password, string searchType, string payerUniqueID, string payerDisplayID, string scheduledDateFrom, string scheduledDateTo, string transactionAmountFrom, string transactionAmountTo, string transactionID, string scheduleID, string paymentCount, string auditUsername);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/ScheduleSearchXml", ReplyAction="http://tempuri.org/IPayLinkService/ScheduleSearchXmlResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        string ScheduleSearchXml(string username, string password, string searchType, string payerUniqueID, string payerDisplayID, string scheduledDateFrom, string scheduledDateTo, string transactionAmountFrom, string transactionAmountTo, string transactionID, string scheduleID, string paymentCount, string auditUsername);
        
                /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/TransactionSearch", ReplyAction="http://tempuri.org/IPayLinkService/TransactionSearchResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        System.Data.DataSet TransactionSearch(string username, string password, string transactionID, string transactionReceiptID, 
                string payerUniqueID, string payerDisplayID, string scheduleID, 
                string transactionDateFrom, string transactionDateTo, string transactionTimeFrom, string transactionTimeTo, 
                string transactionAmountFrom, string transactionAmountTo, string transactionType, 
                string transactionStatus, string rejectionTypeID, 
                string bankAccountBsb, string bankAccountNumber, string creditCardNumberFirst4Digits, 
                string creditCardNumberLast3Digits, string creditCardType,
                string auditUsername);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/TransactionSearchXml", ReplyAction="http://tempuri.org/IPayLinkService/TransactionSearchXmlResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        string TransactionSearchXml(string username, string password, string transactionID, string transactionReceiptID, 
                string payerUniqueID, string payerDisplayID, string scheduleID, 
                string transactionDateFrom, string transactionDateTo, string transactionTimeFrom, string transactionTimeTo, 
                string transactionAmountFrom, string transactionAmountTo, string transactionType, 
                string transactionStatus, string rejectionTypeID, 
                string bankAccountBsb, string bankAccountNumber, string creditCardNumberFirst4Digits, 
                string creditCardNumberLast3Digits, string creditCardType,
                string auditUsername);
        
                /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/ChargeBusiness", ReplyAction="http://tempuri.org/IPayLinkService/ChargeBusinessResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        void ChargeBusiness(string username, string password, string businessID, long chargeAmountInCents, string chargeType, string chargeDescription, string collectionDate, string auditUsername);
        
                /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/ClearPayerOwingFees", ReplyAction="http://tempuri.org/IPayLinkService/ClearPayerOwingFeesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.PayerNotFoundFault), Action="PayerNotFoundFault", Name="PayerNotFoundFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        void ClearPayerOwingFees(string username, string password, string payerUniqueID, string auditUsername);
        
                /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/PayerCopyPaymentMethod", ReplyAction="http://tempuri.org/IPayLinkService/PayerCopyPaymentMethodResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.PayerNotFoundFault), Action="PayerNotFoundFault", Name="PayerNotFoundFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        void PayerCopyPaymentMethod(string username, string password, string copyFromPayerUniqueID, string copyToPayerUniqueID, string auditUsername);
                /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/ChargeStoredCard", ReplyAction="http://tempuri.org/IPayLinkService/ChargeStoredCardResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.DuplicateTransactionFault), Action="DuplicateTransactionFault", Name="DuplicateTransactionFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.NoExistingAccountDetailsFault), Action="NoExistingAccountDetailsFault", Name="NoExistingAccountDetailsFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.PayerNotFoundFault), Action="PayerNotFoundFault", Name="PayerNotFoundFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.RestrictedDueToPayerStatusFault), Action="RestrictedDueToPayerStatusFault", Name="RestrictedDueToPayerStatusFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        void ChargeStoredCard(string username, string password, string payerUniqueID, string transactionID, string transactionDescription, long transactionAmountInCents, bool applyToSchedule, string auditUsername, ref string resultID, ref int resultRejectionTypeID, ref string resultDescription, ref string resultBankReceiptID, ref string resultBankSettlementDate);
        
                /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/StoredCreditCardTransaction", ReplyAction="http://tempuri.org/IPayLinkService/StoredCreditCardTransactionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.DuplicateTransactionFault), Action="DuplicateTransactionFault", Name="DuplicateTransactionFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.NoExistingAccountDetailsFault), Action="NoExistingAccountDetailsFault", Name="NoExistingAccountDetailsFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.PayerNotFoundFault), Action="PayerNotFoundFault", Name="PayerNotFoundFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.RestrictedDueToPayerStatusFault), Action="RestrictedDueToPayerStatusFault", Name="RestrictedDueToPayerStatusFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        string StoredCreditCardTransaction(string username, string password, string processType, string payerUniqueID, string transactionID, string transactionDescription, long transactionAmountInCents, string currency, string transactionSource, string validationLevel, string extraFields, bool applyToSchedule, string auditUsername, string auditUserIP);
        
                /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/CreditCardTransaction", ReplyAction="http://tempuri.org/IPayLinkService/CreditCardTransactionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.DuplicateTransactionFault), Action="DuplicateTransactionFault", Name="DuplicateTransactionFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        string CreditCardTransaction(string username, string password, 
            string processType, string payerUniqueID, string transactionID, string transactionDescription, 
            string creditCardNumber, string creditCardExpiryDate, string creditCardCcv, string creditCardName, 
            long transactionAmountInCents, string currency, string transactionSource, string validationLevel, 
            string payerFirstName, string payerLastName, 
            string payerAddressStreet, string payerAddressSuburb, string payerAddressState, string payerAddressPostCode, string payerAddressCountry,
            string payerEmail, string payerPhone, string payerMobile, string extraFields, string auditUsername, string auditUserIP);
        
                /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/CreditCardTransactionUpdate", ReplyAction="http://tempuri.org/IPayLinkService/CreditCardTransactionUpdateResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.TransactionNotFoundFault), Action="TransactionNotFoundFault", Name="TransactionNotFoundFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.DuplicateTransactionFault), Action="DuplicateTransactionFault", Name="DuplicateTransactionFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.TransactionNotValidFault), Action="TransactionNotValidFault", Name="TransactionNotValidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        string CreditCardTransactionUpdate(string username, string password, 
            string processType, string processAmountInCents, string transactionID, string transactionDescription, 
            string originalTransactionID, string originalBankReceiptID, 
            string originalCreditCardNumber, string originalCreditCardExpiryDate, string originalCreditCardCcv, string originalCreditCardName,
            string extraFields, string auditUsername, string auditUserIP);
        
                /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/TransactionActivitySearch", ReplyAction="http://tempuri.org/IPayLinkService/TransactionActivitySearchResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        System.Data.DataSet TransactionActivitySearch(string username, string password,
                string transactionDateFrom, string transactionDateTo, string transactionDateTimeZone, string transactionType, string transactionStatus,
                string transactionID, string transactionReceiptID, string transactionDescription, string extraFields,
                string auditUsername);
       
                /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/TransactionActivitySearchXml", ReplyAction="http://tempuri.org/IPayLinkService/TransactionActivitySearchXmlResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        string TransactionActivitySearchXml(string username, string password,
                string transactionDateFrom, string transactionDateTo, string transactionDateTimeZone, string transactionType, string transactionStatus,
                string transactionID, string transactionReceiptID, string transactionDescription, string extraFields,
                string auditUsername);
        
        
                /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/FeeSearch", ReplyAction="http://tempuri.org/IPayLinkService/FeeSearchResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        System.Data.DataSet FeeSearch(string username, string password, string reportType, 
                string feeDateFrom, string feeDateTo, string feeDateTimeZone, string feeType, string paidBy, string paidTo, string feeCollectionMethod,
                string transactionType,
                string transactionID, string transactionReceiptID, string transactionDescription, string extraFields,
                string auditUsername);
                
                /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/FeeSearchXml", ReplyAction="http://tempuri.org/IPayLinkService/FeeSearchXmlResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        string FeeSearchXml(string username, string password, string reportType, 
                string feeDateFrom, string feeDateTo, string feeDateTimeZone, string feeType, string paidBy, string paidTo, string feeCollectionMethod,
                string transactionType,
                string transactionID, string transactionReceiptID, string transactionDescription, string extraFields,
                string auditUsername);
        
        
                /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/TransactionHistorySearch", ReplyAction="http://tempuri.org/IPayLinkService/TransactionHistorySearchResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        System.Data.DataSet TransactionHistorySearch(string username, string password,
                string transactionDateFrom, string transactionDateTo, string transactionDateTimeZone, string transactionType, string transactionStatus,
                string transactionID, string transactionReceiptID, string transactionDescription, string extraFields,
                string auditUsername);
                
                /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/TransactionHistorySearchXml", ReplyAction="http://tempuri.org/IPayLinkService/TransactionHistorySearchXmlResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        string TransactionHistorySearchXml(string username, string password,
                string transactionDateFrom, string transactionDateTo, string transactionDateTimeZone, string transactionType, string transactionStatus,
                string transactionID, string transactionReceiptID, string transactionDescription, string extraFields,
                string auditUsername);

                /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/WalletTransaction", ReplyAction="http://tempuri.org/IPayLinkService/WalletTransactionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.DuplicateTransactionFault), Action="DuplicateTransactionFault", Name="DuplicateTransactionFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        string WalletTransaction(string username, string password, 
            string processType, string payerUniqueID, string transactionID, string transactionDescription,
            string itemName, string itemDescription,
            long transactionAmountInCents, string currency, string transactionSource, string validationLevel, 
            string payerFirstName, string payerLastName, 
            string payerAddressStreet, string payerAddressSuburb, string payerAddressState, string payerAddressPostCode, string payerAddressCountry,
            string payerEmail, string payerPhone, string payerMobile,
            string extraFields, string successUrl, string cancelUrl,
            string auditUsername, string auditUserIP);

                /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/TransactionStatus", ReplyAction="http://tempuri.org/IPayLinkService/TransactionStatusResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.TransactionNotFoundFault), Action="TransactionNotFoundFault", Name="TransactionNotFoundFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ServiceUnavailableFault), Action="ServiceUnavailableFault", Name="ServiceUnavailableFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.TransactionNotValidFault), Action="TransactionNotValidFault", Name="TransactionNotValidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        string TransactionStatus(string username, string password, string transactionID, string bankReceiptID, string extraFields);
        
                /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPayLinkService/LookupCardBIN", ReplyAction="http://tempuri.org/IPayLinkService/LookupCardBINResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.UnauthorizedAccessFault), Action="UnauthorizedAccessFault", Name="UnauthorizedAccessFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentMissingFault), Action="ArgumentMissingFault", Name="ArgumentMissingFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        [System.ServiceModel.FaultContractAttribute(typeof(PaymentProcessing.IntegraPay.IntegraPayService.ArgumentInvalidFault), Action="ArgumentInvalidFault", Name="ArgumentInvalidFault", Namespace="http://schemas.datacontract.org/2004/07/TPS.WCFService")]
        string LookupCardBIN(string username, string password, string cardBIN, string format);
        
    }
}
