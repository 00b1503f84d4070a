-- Stand-in for SQL Server: the company database's procedures that 004's background EFT processes (AutoProcesses,
-- job L1) call, in T-SQL, run by the stand-in's interpreter; each written from what its callers pass and read back.

-- The EFT transaction list (ACHTransactionHandler.GetAchTransactions): the rows of a status held up to the hold date,
-- of cards ('Y') or banks ('N') and of one merchant and branch where these are given, with their count and total.
-- Paging, FilterWhere and OrderByClause (the back office grid's) are not applied: rows come in ACH_Id order.
CREATE PROCEDURE SEFT_Get_ACHTransactions @BranchID int = 0, @HoldDate datetime = NULL, @CreditCard varchar(1) = NULL,
    @MerchantId varchar(20) = NULL, @Status varchar(20) = NULL, @ApplyPaging varchar(1) = 'N', @PageNum int = 0, @PageRows int = 0,
    @IncludeInactive varchar(1) = 'N', @FilterWhere nvarchar(4000) = '', @OrderByClause nvarchar(4000) = '', @IsOrderByDateField bit = 0,
    @TotalRows int OUTPUT, @TotalAmount money OUTPUT
AS
BEGIN
    SELECT @TotalRows = COUNT(*), @TotalAmount = ISNULL(SUM(a.Amount), 0)
    FROM AR_ACH a INNER JOIN AR_Customer cu ON cu.Customer_Id = a.Customer_Id
    WHERE a.ACH_Id > 1 AND (ISNULL(@Status, '') = '' OR a.Trans_Status = @Status) AND (@HoldDate IS NULL OR ISNULL(a.Hold_Date, @HoldDate) <= @HoldDate)
        AND (ISNULL(@CreditCard, '') = '' OR a.Credit_Card = @CreditCard) AND (ISNULL(@MerchantId, '') = '' OR a.Merchant_Id = @MerchantId)
        AND (ISNULL(@BranchID, 0) = 0 OR cu.Branch_Id = @BranchID) AND (@IncludeInactive = 'Y' OR ISNULL(a.Inactive, 'N') <> 'Y')
    SELECT a.ACH_Id, BranchName = ISNULL(b.Description, ''), b.Branch_Code, cu.Customer_Number, Customer_Name = ISNULL(cu.Customer_Name, ''),
        a.Amount, a.Type_UAIM, Invoice_Number = CAST(ISNULL((SELECT MIN(i.Invoice_Number) FROM AR_ACH_Invoice ai
            INNER JOIN AR_Invoice i ON i.Invoice_Id = ai.Invoice_Id WHERE ai.ACH_Id = a.ACH_Id), 0) AS varchar(15)),
        Net_Due = (SELECT SUM(i.Net_Due) FROM AR_ACH_Invoice ai INNER JOIN AR_Invoice i ON i.Invoice_Id = ai.Invoice_Id WHERE ai.ACH_Id = a.ACH_Id),
        Response_Type = ISNULL(a.Response_Type, ''), Response_Code = ISNULL(a.Response_Code, ''), Posted = ISNULL(a.Posted, 'N'),
        Last_Four_Digits = ISNULL(a.Last_Four_Digits, ''), ACH_Direct_Token = ISNULL(a.ACH_Direct_Token, ''), a.Payment_Method_Id,
        Card_Type = ISNULL(a.Card_Type, ''), Merchant_Id = ISNULL(a.Merchant_Id, ''), Expiration_Month = ISNULL(a.Expiration_Month, ''),
        Expiration_Year = ISNULL(a.Expiration_Year, ''), Name_On_Card = ISNULL(a.Name_On_Card, ''), Card_Number = ISNULL(a.Card_Number, ''),
        a.Submitted, a.Submit_Date, a.Hold_Date, a.Voided, Void_Reason = ISNULL(a.Void_Reason, ''), Authorization_Code = ISNULL(a.Authorization_Code, ''),
        a.Trans_Status, Trans_Message = ISNULL(a.Trans_Message, ''), Trans_Reference = ISNULL(a.Trans_Reference, ''),
        Trace_Number = ISNULL(a.Trace_Number, ''), Ready_To_Post = ISNULL(a.Ready_To_Post, 'N'), a.Is_Credit, a.SettledDate, a.Inactive,
        Category_Code = ISNULL(cat.Category_Code, ''), Account_Code = ISNULL(gl.Account_Code, ''), Checking_Or_Savings = ISNULL(a.Checking_Or_Savings, ''),
        Bank_Account_Name = ISNULL(a.Bank_Account_Name, ''), Routing_Number = ISNULL(bk.Routing_Number, ''), Batch_Or_Live = ISNULL(a.Batch_Or_Live, ''),
        TransDesc = ISNULL(a.Description, ''), Batch_Code = ISNULL(a.Batch_Code, ''), UserCode = ISNULL(a.UserCode, ''), a.Credit_Card,
        BankName = ISNULL(a.BankName, ''), Bank_Account = ISNULL(a.Bank_Account, ''), Security_Code = ISNULL(a.Security_Code, ''),
        Customer_Address = ISNULL(a.Customer_Address, ''), Customer_PostalCode = ISNULL(a.Customer_PostalCode, ''),
        Check_Number = ISNULL(a.Check_Number, ''), a.Is_Sale, a.AVS_Response, Second_Response_Code = ISNULL(a.Second_Response_Code, ''),
        Second_Response_Type = ISNULL(a.Second_Response_Type, ''), a.Second_Response_Date, a.ZDeposit_Check_Id, JobNumber = ISNULL(a.JobNumber, '')
    FROM AR_ACH a INNER JOIN AR_Customer cu ON cu.Customer_Id = a.Customer_Id
    INNER JOIN AR_Branch b ON b.Branch_Id = cu.Branch_Id
    LEFT JOIN AR_Category cat ON cat.Category_Id = a.Category_Id
    LEFT JOIN GL_Account gl ON gl.Account_Id = a.Misc_Account_Id
    LEFT JOIN AR_Bank bk ON bk.Bank_Id = a.Bank_Id
    WHERE a.ACH_Id > 1 AND (ISNULL(@Status, '') = '' OR a.Trans_Status = @Status) AND (@HoldDate IS NULL OR ISNULL(a.Hold_Date, @HoldDate) <= @HoldDate)
        AND (ISNULL(@CreditCard, '') = '' OR a.Credit_Card = @CreditCard) AND (ISNULL(@MerchantId, '') = '' OR a.Merchant_Id = @MerchantId)
        AND (ISNULL(@BranchID, 0) = 0 OR cu.Branch_Id = @BranchID) AND (@IncludeInactive = 'Y' OR ISNULL(a.Inactive, 'N') <> 'Y')
    ORDER BY a.ACH_Id
END
GO

-- The gateway's settlement news for the transaction of this reference: its new status, message and settlement
-- response code (kept as its second response); a settled one takes the settlement date.
CREATE PROCEDURE SEFT_ACH_UpdateSettlementResponse @trans_reference varchar(60), @trans_status varchar(20), @trans_message varchar(255) = '',
    @settledDate datetime, @responseCode varchar(10) = ''
AS
    UPDATE AR_ACH SET Trans_Status = @trans_status, Trans_Message = ISNULL(@trans_message, ''),
        SettledDate = CASE WHEN @trans_status = 'SETTLED' THEN @settledDate ELSE SettledDate END,
        Second_Response_Code = ISNULL(@responseCode, ''), Second_Response_Date = @settledDate
    WHERE Trans_Reference = @trans_reference AND ACH_Id > 1
GO

-- The last settlement run of a payment company (processor type); none before its first run.
CREATE PROCEDURE SEFT_NextReconciliationTimings @paymentCompanyId int
AS
    SELECT TOP 1 ReconcileId, PaymentCompanyId, TransactionStartTime, TransactionEndTime, Status
    FROM SEFT_Reconciliation WHERE PaymentCompanyId = @paymentCompanyId
    ORDER BY ReconcileId DESC
GO

CREATE PROCEDURE SEFT_Application_Settings_Get
AS
    SELECT TOP 1 Automate_Submit_Trans, Automate_Post_Trans, Automate_Previously_Funded_Post_Trans, LastUpdatedUserCode
    FROM SEFT_Application_Settings ORDER BY Application_Settings_Id
GO

CREATE PROCEDURE SEFT_Service_Log_Add @Description nvarchar(4000), @IsError bit = 0, @CreatedOn datetime = NULL, @Exception nvarchar(4000) = NULL
AS
    INSERT INTO SEFT_Service_Log (Description, IsError, CreatedOn, Exception) VALUES (@Description, @IsError, ISNULL(@CreatedOn, GETDATE()), @Exception)
GO
