#pragma warning disable 1591

namespace PaymentProcessing.IntegraPay.IntegraPayService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class PayLinkServiceClient : System.ServiceModel.ClientBase<PaymentProcessing.IntegraPay.IntegraPayService.IPayLinkService>, PaymentProcessing.IntegraPay.IntegraPayService.IPayLinkService {
        
        public PayLinkServiceClient() {
        }

        public PayLinkServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }

        public PayLinkServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public PayLinkServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public PayLinkServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public void ScheduleTransactionWithAutoCreatePayer(string username, string password, string payerUniqueID, string payerDisplayID, string payerLastName, string payerFirstName, string payerAddressLine1, string payerAddressLine2, string payerAddressSuburb, string payerAddressState, string payerAddressPostCode, string payerAddressCountry, string payerEmail, string payerPhone, string payerMobileNumber, string paymentMethod, bool useExistingPaymentDetails, string bankAccountBsb, string bankAccountNumber, string bankAccountName, string creditCardNumber, string creditCardExpiryDate, string creditCardName, string transactionID, string transactionDebitDate, long transactionDebitAmountInCents, bool sendRejectionNotificationSms, bool sendRejectionNotificationEmail, System.Collections.Generic.Dictionary<object, object> extraInfoList, string auditUsername) {
            base.Channel.ScheduleTransactionWithAutoCreatePayer(username, password, payerUniqueID, payerDisplayID, payerLastName, payerFirstName, payerAddressLine1, payerAddressLine2, payerAddressSuburb, payerAddressState, payerAddressPostCode, payerAddressCountry, payerEmail, payerPhone, payerMobileNumber, paymentMethod, useExistingPaymentDetails, bankAccountBsb, bankAccountNumber, bankAccountName, creditCardNumber, creditCardExpiryDate, creditCardName, transactionID, transactionDebitDate, transactionDebitAmountInCents, sendRejectionNotificationSms, sendRejectionNotificationEmail, extraInfoList, auditUsername);
        }
        
        public System.Data.DataSet GetNewStatusUpdates(string username, string password) {
            return base.Channel.GetNewStatusUpdates(username, password);
        }
        
        public string GetNewStatusUpdatesString(string username, string password) {
            return base.Channel.GetNewStatusUpdatesString(username, password);
        }
        
        public string GetNewStatusUpdatesXml(string username, string password) {
            return base.Channel.GetNewStatusUpdatesXml(username, password);
        }
        
        public System.Data.DataSet GetNewStatusUpdatesByStatus(string username, string password, string transactionStatus) {
            return base.Channel.GetNewStatusUpdatesByStatus(username, password, transactionStatus);
        }
        
        public string GetNewStatusUpdatesByStatusXml(string username, string password, string transactionStatus) {
            return base.Channel.GetNewStatusUpdatesByStatusXml(username, password, transactionStatus);
        }
        
        public void SetNewStatusUpdateAsReceived(string username, string password, string transactionID, string transactionStatus) {
            base.Channel.SetNewStatusUpdateAsReceived(username, password, transactionID, transactionStatus);
        }
        
        public void ImmediateCreditCardTransaction(string username, string password, string payerUniqueID, string transactionID, string transactionDescription, string creditCardNumber, string creditCardExpiryDate, string creditCardCcv, string creditCardName, long transactionAmountInCents, string auditUsername, ref string resultID, ref int resultRejectionTypeID, ref string resultDescription, ref string resultBankReceiptID, ref string resultBankSettlementDate) {
            base.Channel.ImmediateCreditCardTransaction(username, password, payerUniqueID, transactionID, transactionDescription, creditCardNumber, creditCardExpiryDate, creditCardCcv, creditCardName, transactionAmountInCents, auditUsername, ref resultID, ref resultRejectionTypeID, ref resultDescription, ref resultBankReceiptID, ref resultBankSettlementDate);
        }
        
        public string CheckService(string username, string password) {
            return base.Channel.CheckService(username, password);
        }
        
        public void ImmediateCreditCardTransactionFullReg(string username, string password, string payerUniqueID, string payerDisplayID, string payerFirstName, string payerLastName, string payerEmail, string payerPhoneMobile, string payerPhoneHome, string payerAddressStreet1, string payerAddressStreet2, string payerAddressSuburb, string payerAddressState, string payerAddressPostCode, string payerAddressCountry, string inventoryID, string transactionID, string transactionDescription, string creditCardNumber, string creditCardExpiryDate, string creditCardCcv, string creditCardName, long transactionAmountInCents, string auditUsername, ref string resultID, ref int resultRejectionTypeID, ref string resultDescription, ref string resultBankReceiptID, ref string resultBankSettlementDate) {
            base.Channel.ImmediateCreditCardTransactionFullReg(username, password, payerUniqueID, payerDisplayID, payerFirstName, payerLastName, payerEmail, payerPhoneMobile, payerPhoneHome, payerAddressStreet1, payerAddressStreet2, payerAddressSuburb, payerAddressState, payerAddressPostCode, payerAddressCountry, inventoryID, transactionID, transactionDescription, creditCardNumber, creditCardExpiryDate, creditCardCcv, creditCardName, transactionAmountInCents, auditUsername, ref resultID, ref resultRejectionTypeID, ref resultDescription, ref resultBankReceiptID, ref resultBankSettlementDate);
        }
        
        public void ImmediateCreditCardTransactionFullPayerInfo(string username, string password, string payerUniqueID, string transactionID, string transactionDescription, string creditCardNumber, string creditCardExpiryDate, string creditCardCcv, string creditCardName, long transactionAmountInCents, string payerFirstName, string payerLastName, string payerAddressStreet, string payerAddressSuburb, string payerAddressState, string payerAddressPostCode, string payerAddressCountry, string payerEmail, string payerPhone, string payerMobile, string payerExtraInfo, string auditUsername, ref string resultID, ref int resultRejectionTypeID, ref string resultDescription, ref string resultBankReceiptID, ref string resultBankSettlementDate) {
            base.Channel.ImmediateCreditCardTransactionFullPayerInfo(username, password, payerUniqueID, transactionID, transactionDescription, creditCardNumber, creditCardExpiryDate, creditCardCcv, creditCardName, transactionAmountInCents, payerFirstName, payerLastName, payerAddressStreet, payerAddressSuburb, payerAddressState, payerAddressPostCode, payerAddressCountry, payerEmail, payerPhone, payerMobile, payerExtraInfo, auditUsername, ref resultID, ref resultRejectionTypeID, ref resultDescription, ref resultBankReceiptID, ref resultBankSettlementDate);
        }
        
        public void RefundTransaction(string username, string password, string transactionID, string auditUsername) {
            base.Channel.RefundTransaction(username, password, transactionID, auditUsername);
        }
        
        public string PayerSave(string username, string password, string payerUniqueID, string payerDisplayID, string payerLastName, string payerFirstName, string dateOfBirth, string payerAddressLine1, string payerAddressLine2, string payerAddressSuburb, string payerAddressState, string payerAddressPostCode, string payerAddressCountry, string payerEmail, string payerPhone, string payerMobileNumber, string contractStartDate, string sendRejectionNotificationSms, string sendRejectionNotificationEmail, string salespersonUsername, string identificationType, string identificationNumber, string extraInfo, string auditUsername) {
            return base.Channel.PayerSave(username, password, payerUniqueID, payerDisplayID, payerLastName, payerFirstName, dateOfBirth, payerAddressLine1, payerAddressLine2, payerAddressSuburb, payerAddressState, payerAddressPostCode, payerAddressCountry, payerEmail, payerPhone, payerMobileNumber, contractStartDate, sendRejectionNotificationSms, sendRejectionNotificationEmail, salespersonUsername, identificationType, identificationNumber, extraInfo, auditUsername);
        }
        
        public void PayerSavePaymentMethod(string username, string password, string payerUniqueID, string paymentMethod, string bankAccountBsb, string bankAccountNumber, string bankAccountName, string bankAccountType, string creditCardNumber, string creditCardExpiryDate, string creditCardName, string auditUsername) {
            base.Channel.PayerSavePaymentMethod(username, password, payerUniqueID, paymentMethod, bankAccountBsb, bankAccountNumber, bankAccountName, bankAccountType, creditCardNumber, creditCardExpiryDate, creditCardName, auditUsername);
        }
        
        public void PayerChangeStatus(string username, string password, string payerUniqueID, string newStatus, string statusChangeDate, string auditUsername) {
            base.Channel.PayerChangeStatus(username, password, payerUniqueID, newStatus, statusChangeDate, auditUsername);
        }
        
        public System.Data.DataSet PayerSearch(string username, string password, string searchType, string payerUniqueID, string payerDisplayID, string payerLastName, string payerFirstName, string payerStatusID, string paymentMethod, string bankAccountBsb, string bankAccountNumber, string creditCardNumberFirst4Digits, string creditCardNumberLast3Digits, string creditCardExpiryDateFrom, string creditCardExpiryDateTo, string creditCardType, string addressSuburb, string addressState, string addressPostcode, string createdDateFrom, string createdDateTo, string firstTransactionDateFrom, string firstTransactionDateTo, string lastTransactionDateFrom, string lastTransactionDateTo, string lastTransactionStatus, string nextTransactionDateFrom, string nextTransactionDateTo, string totalTransactionAttemptsFrom, string totalTransactionAttemptsTo, string totalTransactionAttemptsAmountFrom, string totalTransactionAttemptsAmountTo, string totalSuccessfulTransactionsFrom, string totalSuccessfulTransactionsTo, string totalSuccessfulTransactionsAmountFrom, string totalSuccessfulTransactionsAmountTo, string totalRejectedTransactionsFrom, string totalRejectedTransactionsTo, string totalRejectedTransactionsAmountFrom, string totalRejectedTransactionsAmountTo, string totalConsecutiveRejectedTransactions, string auditUsername) {
            return base.Channel.PayerSearch(username, password, searchType, payerUniqueID, payerDisplayID, payerLastName, payerFirstName, payerStatusID, paymentMethod, bankAccountBsb, bankAccountNumber, creditCardNumberFirst4Digits, creditCardNumberLast3Digits, creditCardExpiryDateFrom, creditCardExpiryDateTo, creditCardType, addressSuburb, addressState, addressPostcode, createdDateFrom, createdDateTo, firstTransactionDateFrom, firstTransactionDateTo, lastTransactionDateFrom, lastTransactionDateTo, lastTransactionStatus, nextTransactionDateFrom, nextTransactionDateTo, totalTransactionAttemptsFrom, totalTransactionAttemptsTo, totalTransactionAttemptsAmountFrom, totalTransactionAttemptsAmountTo, totalSuccessfulTransactionsFrom, totalSuccessfulTransactionsTo, totalSuccessfulTransactionsAmountFrom, totalSuccessfulTransactionsAmountTo, totalRejectedTransactionsFrom, totalRejectedTransactionsTo, totalRejectedTransactionsAmountFrom, totalRejectedTransactionsAmountTo, totalConsecutiveRejectedTransactions, auditUsername);
        }
        
        public string PayerSearchXml(string username, string password, string searchType, string payerUniqueID, string payerDisplayID, string payerLastName, string payerFirstName, string payerStatusID, string paymentMethod, string bankAccountBsb, string bankAccountNumber, string creditCardNumberFirst4Digits, string creditCardNumberLast3Digits, string creditCardExpiryDateFrom, string creditCardExpiryDateTo, string creditCardType, string addressSuburb, string addressState, string addressPostcode, string createdDateFrom, string createdDateTo, string firstTransactionDateFrom, string firstTransactionDateTo, string lastTransactionDateFrom, string lastTransactionDateTo, string lastTransactionStatus, string nextTransactionDateFrom, string nextTransactionDateTo, string totalTransactionAttemptsFrom, string totalTransactionAttemptsTo, string totalTransactionAttemptsAmountFrom, string totalTransactionAttemptsAmountTo, string totalSuccessfulTransactionsFrom, string totalSuccessfulTransactionsTo, string totalSuccessfulTransactionsAmountFrom, string totalSuccessfulTransactionsAmountTo, string totalRejectedTransactionsFrom, string totalRejectedTransactionsTo, string totalRejectedTransactionsAmountFrom, string totalRejectedTransactionsAmountTo, string totalConsecutiveRejectedTransactions, string auditUsername) {
            return base.Channel.PayerSearchXml(username, password, searchType, payerUniqueID, payerDisplayID, payerLastName, payerFirstName, payerStatusID, paymentMethod, bankAccountBsb, bankAccountNumber, creditCardNumberFirst4Digits, creditCardNumberLast3Digits, creditCardExpiryDateFrom, creditCardExpiryDateTo, creditCardType, addressSuburb, addressState, addressPostcode, createdDateFrom, createdDateTo, firstTransactionDateFrom, firstTransactionDateTo, lastTransactionDateFrom, lastTransactionDateTo, lastTransactionStatus, nextTransactionDateFrom, nextTransactionDateTo, totalTransactionAttemptsFrom, totalTransactionAttemptsTo, totalTransactionAttemptsAmountFrom, totalTransactionAttemptsAmountTo, totalSuccessfulTransactionsFrom, totalSuccessfulTransactionsTo, totalSuccessfulTransactionsAmountFrom, totalSuccessfulTransactionsAmountTo, totalRejectedTransactionsFrom, totalRejectedTransactionsTo, totalRejectedTransactionsAmountFrom, totalRejectedTransactionsAmountTo, totalConsecutiveRejectedTransactions, auditUsername);
        }
        
        public void ScheduleGenerate(string username, string password, string payerUniqueID, string scheduleType, long transactionAmountInCents, string frequency, int frequencyDay, long limitToTransactionCount, long limitToTransactionTotalInCents, string scheduleTemplateID, string startDate, bool removeAllPaymentsBeforeStartDate, string scheduleID, string auditUsername) {
            base.Channel.ScheduleGenerate(username, password, payerUniqueID, scheduleType, transactionAmountInCents, frequency, frequencyDay, limitToTransactionCount, limitToTransactionTotalInCents, scheduleTemplateID, startDate, removeAllPaymentsBeforeStartDate, scheduleID, auditUsername);
        }
        
        public void ScheduleSinglePayment(string username, string password, string payerUniqueID, string debitDate, long transactionAmountInCents, string transactionID, string scheduleID, string auditUsername) {
            base.Channel.ScheduleSinglePayment(username, password, payerUniqueID, debitDate, transactionAmountInCents, transactionID, scheduleID, auditUsername);
        }
        
        public void ScheduleRemoveSinglePayment(string username, string password, string payerUniqueID, string debitDate, string transactionAmountInCents, string transactionID, string scheduleID, string auditUsername) {
            base.Channel.ScheduleRemoveSinglePayment(username, password, payerUniqueID, debitDate, transactionAmountInCents, transactionID, scheduleID, auditUsername);
        }
        
        public void ScheduleChangeAmounts(string username, string password, string payerUniqueID, string changeDate, bool changeAllFromChangeDate, string transactionID, string scheduleID, long newTransactionAmountInCents, string auditUsername) {
            base.Channel.ScheduleChangeAmounts(username, password, payerUniqueID, changeDate, changeAllFromChangeDate, transactionID, scheduleID, newTransactionAmountInCents, auditUsername);
        }
        
        public System.Data.DataSet ScheduleSearch(string username, string password, string searchType, string payerUniqueID, string payerDisplayID, string scheduledDateFrom, string scheduledDateTo, string transactionAmountFrom, string transactionAmountTo, string transactionID, string scheduleID, string paymentCount, string auditUsername) {
            return base.Channel.ScheduleSearch(username, password, searchType, payerUniqueID, payerDisplayID, scheduledDateFrom, scheduledDateTo, transactionAmountFrom, transactionAmountTo, transactionID, scheduleID, paymentCount, auditUsername);
        }
        
        public string ScheduleSearchXml(string username, string password, string searchType, string payerUniqueID, string payerDisplayID, string scheduledDateFrom, string scheduledDateTo, string transactionAmountFrom, string transactionAmountTo, string transactionID, string scheduleID, string paymentCount, string auditUsername) {
            return base.Channel.ScheduleSearchXml(username, password, searchType, payerUniqueID, payerDisplayID, scheduledDateFrom, scheduledDateTo, transactionAmountFrom, transactionAmountTo, transactionID, scheduleID, paymentCount, auditUsername);
        }
        
        public System.Data.DataSet TransactionSearch(string username, string password, string transactionID, string transactionReceiptID, string payerUniqueID, string payerDisplayID, string scheduleID, string transactionDateFrom, string transactionDateTo, string transactionTimeFrom, string transactionTimeTo, string transactionAmountFrom, string transactionAmountTo, string transactionType, string transactionStatus, string rejectionTypeID, string bankAccountBsb, string bankAccountNumber, string creditCardNumberFirst4Digits, string creditCardNumberLast3Digits, string creditCardType, string auditUsername) {
            return base.Channel.TransactionSearch(username, password, transactionID, transactionReceiptID, payerUniqueID, payerDisplayID, scheduleID, transactionDateFrom, transactionDateTo, transactionTimeFrom, transactionTimeTo, transactionAmountFrom, transactionAmountTo, transactionType, transactionStatus, rejectionTypeID, bankAccountBsb, bankAccountNumber, creditCardNumberFirst4Digits, creditCardNumberLast3Digits, creditCardType, auditUsername);
        }
        
        public string TransactionSearchXml(string username, string password, string transactionID, string transactionReceiptID, string payerUniqueID, string payerDisplayID, string scheduleID, string transactionDateFrom, string transactionDateTo, string transactionTimeFrom, string transactionTimeTo, string transactionAmountFrom, string transactionAmountTo, string transactionType, string transactionStatus, string rejectionTypeID, string bankAccountBsb, string bankAccountNumber, string creditCardNumberFirst4Digits, string creditCardNumberLast3Digits, string creditCardType, string auditUsername) {
            return base.Channel.TransactionSearchXml(username, password, transactionID, transactionReceiptID, payerUniqueID, payerDisplayID, scheduleID, transactionDateFrom, transactionDateTo, transactionTimeFrom, transactionTimeTo, transactionAmountFrom, transactionAmountTo, transactionType, transactionStatus, rejectionTypeID, bankAccountBsb, bankAccountNumber, creditCardNumberFirst4Digits, creditCardNumberLast3Digits, creditCardType, auditUsername);
        }
        
        public void ChargeBusiness(string username, string password, string businessID, long chargeAmountInCents, string chargeType, string chargeDescription, string collectionDate, string auditUsername) {
            base.Channel.ChargeBusiness(username, password, businessID, chargeAmountInCents, chargeType, chargeDescription, collectionDate, auditUsername);
        }
        
        public void ClearPayerOwingFees(string username, string password, string payerUniqueID, string auditUsername) {
            base.Channel.ClearPayerOwingFees(username, password, payerUniqueID, auditUsername);
        }
        
        public void PayerCopyPaymentMethod(string username, string password, string copyFromPayerUniqueID, string copyToPayerUniqueID, string auditUsername) {
            base.Channel.PayerCopyPaymentMethod(username, password, copyFromPayerUniqueID, copyToPayerUniqueID, auditUsername);
        }
        
        public void ChargeStoredCard(string username, string password, string payerUniqueID, string transactionID, string transactionDescription, long transactionAmountInCents, bool applyToSchedule, string auditUsername, ref string resultID, ref int resultRejectionTypeID, ref string resultDescription, ref string resultBankReceiptID, ref string resultBankSettlementDate) {
            base.Channel.ChargeStoredCard(username, password, payerUniqueID, transactionID, transactionDescription, transactionAmountInCents, applyToSchedule, auditUsername, ref resultID, ref resultRejectionTypeID, ref resultDescription, ref resultBankReceiptID, ref resultBankSettlementDate);
        }
        
        public string StoredCreditCardTransaction(string username, string password, string processType, string payerUniqueID, string transactionID, string transactionDescription, long transactionAmountInCents, string currency, string transactionSource, string validationLevel, string extraFields, bool applyToSchedule, string auditUsername, string auditUserIP) {
            return base.Channel.StoredCreditCardTransaction(username, password, processType, payerUniqueID, transactionID, transactionDescription, transactionAmountInCents, currency, transactionSource, validationLevel, extraFields, applyToSchedule, auditUsername, auditUserIP);
        }
        
        public string CreditCardTransaction(string username, string password, string processType, string payerUniqueID, string transactionID, string transactionDescription, string creditCardNumber, string creditCardExpiryDate, string creditCardCcv, string creditCardName, long transactionAmountInCents, string currency, string transactionSource, string validationLevel, string payerFirstName, string payerLastName, string payerAddressStreet, string payerAddressSuburb, string payerAddressState, string payerAddressPostCode, string payerAddressCountry, string payerEmail, string payerPhone, string payerMobile, string extraFields, string auditUsername, string auditUserIP) {
            return base.Channel.CreditCardTransaction(username, password, processType, payerUniqueID, transactionID, transactionDescription, creditCardNumber, creditCardExpiryDate, creditCardCcv, creditCardName, transactionAmountInCents, currency, transactionSource, validationLevel, payerFirstName, payerLastName, payerAddressStreet, payerAddressSuburb, payerAddressState, payerAddressPostCode, payerAddressCountry, payerEmail, payerPhone, payerMobile, extraFields, auditUsername, auditUserIP);
        }
        
        public string CreditCardTransactionUpdate(string username, string password, string processType, string processAmountInCents, string transactionID, string transactionDescription, string originalTransactionID, string originalBankReceiptID, string originalCreditCardNumber, string originalCreditCardExpiryDate, string originalCreditCardCcv, string originalCreditCardName, string extraFields, string auditUsername, string auditUserIP) {
            return base.Channel.CreditCardTransactionUpdate(username, password, processType, processAmountInCents, transactionID, transactionDescription, originalTransactionID, originalBankReceiptID, originalCreditCardNumber, originalCreditCardExpiryDate, originalCreditCardCcv, originalCreditCardName, extraFields, auditUsername, auditUserIP);
        }
        
        public System.Data.DataSet TransactionActivitySearch(string username, string password, string transactionDateFrom, string transactionDateTo, string transactionDateTimeZone, string transactionType, string transactionStatus, string transactionID, string transactionReceiptID, string transactionDescription, string extraFields, string auditUsername) {
            return base.Channel.TransactionActivitySearch(username, password, transactionDateFrom, transactionDateTo, transactionDateTimeZone, transactionType, transactionStatus, transactionID, transactionReceiptID, transactionDescription, extraFields, auditUsername);
        }
        
        public string TransactionActivitySearchXml(string username, string password, string transactionDateFrom, string transactionDateTo, string transactionDateTimeZone, string transactionType, string transactionStatus, string transactionID, string transactionReceiptID, string transactionDescription, string extraFields, string auditUsername) {
            return base.Channel.TransactionActivitySearchXml(username, password, transactionDateFrom, transactionDateTo, transactionDateTimeZone, transactionType, transactionStatus, transactionID, transactionReceiptID, transactionDescription, extraFields, auditUsername);
        }

        public System.Data.DataSet FeeSearch(string username, string password, string reportType, string feeDateFrom, string feeDateTo, string feeDateTimeZone, string feeType, string paidBy, string paidTo, string feeCollectionMethod, string transactionType, string transactionID, string transactionReceiptID, string transactionDescription, string extraFields, string auditUsername) {
            return base.Channel.FeeSearch(username, password, reportType, feeDateFrom, feeDateTo, feeDateTimeZone, feeType, paidBy, paidTo, feeCollectionMethod, transactionType, transactionID, transactionReceiptID, transactionDescription, extraFields, auditUsername);
        }
       
        public string FeeSearchXml(string username, string password, string reportType, string feeDateFrom, string feeDateTo, string feeDateTimeZone, string feeType, string paidBy, string paidTo, string feeCollectionMethod, string transactionType, string transactionID, string transactionReceiptID, string transactionDescription, string extraFields, string auditUsername) {
            return base.Channel.FeeSearchXml(username, password, reportType, feeDateFrom, feeDateTo, feeDateTimeZone, feeType, paidBy, paidTo, feeCollectionMethod, transactionType, transactionID, transactionReceiptID, transactionDescription, extraFields, auditUsername);
        }

        public System.Data.DataSet TransactionHistorySearch(string username, string password, string transactionDateFrom, string transactionDateTo, string transactionDateTimeZone, string transactionType, string transactionStatus, string transactionID, string transactionReceiptID, string transactionDescription, string extraFields, string auditUsername) {
            return base.Channel.TransactionHistorySearch(username, password, transactionDateFrom, transactionDateTo, transactionDateTimeZone, transactionType, transactionStatus, transactionID, transactionReceiptID, transactionDescription, extraFields, auditUsername);
        }
        
        public string TransactionHistorySearchXml(string username, string password, string transactionDateFrom, string transactionDateTo, string transactionDateTimeZone, string transactionType, string transactionStatus, string transactionID, string transactionReceiptID, string transactionDescription, string extraFields, string auditUsername) {
            return base.Channel.TransactionHistorySearchXml(username, password, transactionDateFrom, transactionDateTo, transactionDateTimeZone, transactionType, transactionStatus, transactionID, transactionReceiptID, transactionDescription, extraFields, auditUsername);
        }
        
        public string WalletTransaction(string username, string password, string processType, string payerUniqueID, string transactionID, string transactionDescription, string itemName, string itemDescription, long transactionAmountInCents, string currency, string transactionSource, string validationLevel, string payerFirstName, string payerLastName, string payerAddressStreet, string payerAddressSuburb, string payerAddressState, string payerAddressPostCode, string payerAddressCountry, string payerEmail, string payerPhone, string payerMobile, string extraFields, string successUrl, string cancelUrl, string auditUsername, string auditUserIP) {
            return base.Channel.WalletTransaction(username, password, processType, payerUniqueID, transactionID, transactionDescription, itemName, itemDescription, transactionAmountInCents, currency, transactionSource, validationLevel, payerFirstName, payerLastName, payerAddressStreet, payerAddressSuburb, payerAddressState, payerAddressPostCode, payerAddressCountry, payerEmail, payerPhone, payerMobile, extraFields, successUrl, cancelUrl, auditUsername, auditUserIP);
        }
        
        public string TransactionStatus(string username, string password, string transactionID, string bankReceiptID, string extraFields) {
            return base.Channel.TransactionStatus(username, password, transactionID, bankReceiptID, extraFields);
        }
        
        public string LookupCardBIN(string username, string password, string cardBIN, string format) {
            return base.Channel.LookupCardBIN(username, password, cardBIN, format);
        }
    }
}
#pragma warning restore 1591
