-- Stand-in for SQL Server: the company database's procedures behind PaymentProcessing's back-office handlers (the ACH grid
-- and transaction edits, lookups, customers, deposits, refunds, the dispute and document cache, reconciliation
-- history, application settings), in T-SQL, run by the stand-in's interpreter. Each is written from what its
-- callers pass and read back.

-- The ACH grid (ACHTransactionHandler.GetAchTransactions): the transactions the filters select, plus the caller's
-- own where fragment over the grid's columns, ordered by the caller's order clause (ACH_Id when empty), one page
-- of them when paging (PageNum counts from 1); the totals count and sum the whole selection.
CREATE PROCEDURE SEFT_Get_ACHTransactions @BranchID int = 0, @HoldDate datetime = NULL, @CreditCard varchar(1) = '', @MerchantId varchar(20) = '',
    @Status varchar(20) = '', @ApplyPaging varchar(1) = 'N', @PageNum int = 1, @PageRows int = 50, @IncludeInactive varchar(1) = 'N',
    @FilterWhere varchar(max) = '', @OrderByClause varchar(max) = '', @IsOrderByDateField bit = 0, @TotalRows int OUTPUT, @TotalAmount money OUTPUT
AS
BEGIN
    DECLARE @base varchar(max), @where varchar(max), @order varchar(max)
    SET @base = 'SELECT a.ACH_Id, BranchName = ISNULL(b.Description, ''''), b.Branch_Code, cu.Customer_Number, Customer_Name = ISNULL(cu.Customer_Name, ''''),
        a.Amount, Type_UAIM = ISNULL(a.Type_UAIM, ''''),
        Invoice_Number = CAST(ISNULL((SELECT MIN(i.Invoice_Number) FROM AR_ACH_Invoice ai INNER JOIN AR_Invoice i ON i.Invoice_Id = ai.Invoice_Id
            WHERE ai.ACH_Id = a.ACH_Id), 0) AS varchar(15)),
        Net_Due = (SELECT SUM(i.Net_Due) FROM AR_ACH_Invoice ai INNER JOIN AR_Invoice i ON i.Invoice_Id = ai.Invoice_Id WHERE ai.ACH_Id = a.ACH_Id),
        Response_Type = ISNULL(a.Response_Type, ''''), Response_Code = ISNULL(a.Response_Code, ''''), Posted = ISNULL(a.Posted, ''N''),
        Last_Four_Digits = ISNULL(a.Last_Four_Digits, ''''), ACH_Direct_Token = ISNULL(a.ACH_Direct_Token, ''''), a.Payment_Method_Id,
        Card_Type = ISNULL(a.Card_Type, ''''), Merchant_Id = ISNULL(a.Merchant_Id, ''''), Expiration_Month = ISNULL(a.Expiration_Month, ''''),
        Expiration_Year = ISNULL(a.Expiration_Year, ''''), Name_On_Card = ISNULL(a.Name_On_Card, ''''), Card_Number = ISNULL(a.Card_Number, ''''),
        a.Submitted, a.Submit_Date, a.Hold_Date, a.Voided, Void_Reason = ISNULL(a.Void_Reason, ''''),
        Authorization_Code = ISNULL(a.Authorization_Code, ''''), Trans_Status = ISNULL(a.Trans_Status, ''''), Trans_Message = ISNULL(a.Trans_Message, ''''),
        Trans_Reference = ISNULL(a.Trans_Reference, ''''), Trace_Number = ISNULL(a.Trace_Number, ''''), Ready_To_Post = ISNULL(a.Ready_To_Post, ''N''),
        a.Is_Credit, a.SettledDate, a.Inactive, Category_Code = ISNULL(cat.Category_Code, ''''), Account_Code = ISNULL(gl.Account_Code, ''''),
        Checking_Or_Savings = ISNULL(a.Checking_Or_Savings, ''''), Bank_Account_Name = ISNULL(a.Bank_Account_Name, ''''),
        Routing_Number = ISNULL(bk.Routing_Number, ''''), Batch_Or_Live = ISNULL(a.Batch_Or_Live, ''''), TransDesc = ISNULL(a.Description, ''''),
        Batch_Code = ISNULL(a.Batch_Code, ''''), UserCode = ISNULL(a.UserCode, ''''), Credit_Card = ISNULL(a.Credit_Card, ''N''),
        BankName = ISNULL(a.BankName, ''''), Bank_Account = ISNULL(a.Bank_Account, ''''), Security_Code = ISNULL(a.Security_Code, ''''),
        Customer_Address = ISNULL(a.Customer_Address, ''''), Customer_PostalCode = ISNULL(a.Customer_PostalCode, ''''),
        Check_Number = ISNULL(a.Check_Number, ''''), Is_Sale = ISNULL(a.Is_Sale, ''Y''), a.AVS_Response,
        Second_Response_Code = ISNULL(a.Second_Response_Code, ''''), Second_Response_Type = ISNULL(a.Second_Response_Type, ''''),
        a.Second_Response_Date, a.ZDeposit_Check_Id, JobNumber = ISNULL(a.JobNumber, ''''), a.Entered_Date
    FROM AR_ACH a INNER JOIN AR_Customer cu ON cu.Customer_Id = a.Customer_Id
    INNER JOIN AR_Branch b ON b.Branch_Id = cu.Branch_Id
    LEFT JOIN AR_Category cat ON cat.Category_Id = a.Category_Id
    LEFT JOIN GL_Account gl ON gl.Account_Id = a.Misc_Account_Id
    LEFT JOIN AR_Bank bk ON bk.Bank_Id = a.Bank_Id
    WHERE a.ACH_Id > 1 AND (ISNULL(@BranchID, 0) = 0 OR cu.Branch_Id = @BranchID)
        AND (ISNULL(@CreditCard, '''') = '''' OR a.Credit_Card = @CreditCard) AND (ISNULL(@MerchantId, '''') = '''' OR a.Merchant_Id = @MerchantId)
        AND (ISNULL(@Status, '''') = '''' OR a.Trans_Status = @Status) AND (@IncludeInactive = ''Y'' OR ISNULL(a.Inactive, ''N'') <> ''Y'')
        AND (@HoldDate IS NULL OR a.Hold_Date IS NULL OR a.Hold_Date < DATEADD(day, 1, CAST(@HoldDate AS date)))'
    SET @where = CASE WHEN LTRIM(ISNULL(@FilterWhere, '')) = '' THEN '' ELSE ' AND (' + @FilterWhere + ')' END
    SET @order = CASE WHEN LTRIM(ISNULL(@OrderByClause, '')) = '' THEN 't.ACH_Id' ELSE @OrderByClause END
    EXEC ('SELECT @TotalRows = COUNT(*), @TotalAmount = ISNULL(SUM(t.Amount), 0) FROM (' + @base + ') t WHERE 1 = 1' + @where)
    EXEC ('SELECT p.* FROM (SELECT t.*, RowNum = ROW_NUMBER() OVER (ORDER BY ' + @order + ') FROM (' + @base + ') t WHERE 1 = 1' + @where + ') p
        WHERE @ApplyPaging <> ''Y'' OR p.RowNum BETWEEN (@PageNum - 1) * @PageRows + 1 AND @PageNum * @PageRows ORDER BY p.RowNum')
END
GO

-- One transaction for its detail form: the card or, for a bank transaction, the bank's code and account.
CREATE PROCEDURE SEFT_Get_ACHTransactionDetail @ach_id int
AS
    SELECT a.ACH_Id AS Ach_Id, ISNULL(a.ACH_Direct_Token, '') AS ACH_Direct_Token, ISNULL(a.Authorization_Code, '') AS Authorization_Code,
        ISNULL(a.Trace_Number, '') AS Trace_Number, ISNULL((SELECT MIN(i.Invoice_Number) FROM AR_ACH_Invoice ai INNER JOIN AR_Invoice i
            ON i.Invoice_Id = ai.Invoice_Id WHERE ai.ACH_Id = a.ACH_Id), 0) AS Invoice_Number,
        ISNULL(a.Type_UAIM, '') AS Type_UAIM, ISNULL(a.Description, '') AS AchDescription, a.Amount, a.Hold_Date, a.Submit_Date,
        ISNULL(a.Credit_Card, 'N') AS Credit_Card, ISNULL(a.Last_Four_Digits, '') AS Last_Four_Digits, a.Payment_Method_Id,
        ISNULL(a.Card_Number, '') AS Card_Number, ISNULL(a.Card_Type, '') AS Card_Type, ISNULL(a.Expiration_Month, '') AS Expiration_Month,
        ISNULL(a.Expiration_Year, '') AS Expiration_Year, ISNULL(a.Name_On_Card, '') AS Name_On_Card, ISNULL(bk.Code, '') AS Code,
        ISNULL(a.Bank_Account, '') AS Bank_Account
    FROM AR_ACH a LEFT JOIN AR_Bank bk ON bk.Bank_Id = a.Bank_Id
    WHERE a.ACH_Id = @ach_id
GO

CREATE PROCEDURE SEFT_ACH_Update_Token @ach_id int, @new_token varchar(60)
AS
    UPDATE AR_ACH SET ACH_Direct_Token = @new_token WHERE ACH_Id = @ach_id
GO

-- A void by a user: the transaction is marked voided and no longer posts; its invoices no longer wait on it.
CREATE PROCEDURE SEFT_ACH_VoidTransaction @ach_id int, @user_code varchar(30)
AS
BEGIN
    UPDATE AR_ACH SET Voided = 'Y', Trans_Status = 'VOIDED', Response_Type = 'V', Ready_To_Post = 'N', Void_Reason = 'Voided by ' + @user_code,
        SettledDate = GETDATE()
    WHERE ACH_Id = @ach_id
    UPDATE AR_Invoice SET Has_Pending_EFT = 'N' WHERE Invoice_Id IN (SELECT Invoice_Id FROM AR_ACH_Invoice WHERE ACH_Id = @ach_id)
END
GO

CREATE PROCEDURE SEFT_AchTransactionInactivate @ach_id int
AS
    UPDATE AR_ACH SET Inactive = 'Y' WHERE ACH_Id = @ach_id
GO

-- Another stored card or bank of the customer pays the transaction: its details are copied onto it.
CREATE PROCEDURE SEFT_ACH_Transaction_CC_Update @achId int, @customerCCId int, @description varchar(100), @holdDate datetime
AS
    UPDATE AR_ACH SET Credit_Card = 'Y', Card_Type = cc.Card_Type, Card_Number = ISNULL(cc.Card_Number, ''), Expiration_Month = cc.Expiration_Month,
        Expiration_Year = cc.Expiration_Year, Name_On_Card = cc.Account_Name, Last_Four_Digits = cc.Last_Four_Digits,
        ACH_Direct_Token = cc.ACH_Direct_Token, Payment_Method_Id = cc.Payment_Method_Id, Bank_Id = 1, Checking_Or_Savings = '',
        Bank_Account_Name = '', BankName = '', Description = @description, Hold_Date = @holdDate
    FROM AR_Customer_CC cc WHERE cc.Customer_CC_Id = @customerCCId AND AR_ACH.ACH_Id = @achId
GO

CREATE PROCEDURE SEFT_ACH_Transaction_Bank_Update @achId int, @customerBankId int, @description varchar(100), @holdDate datetime
AS
    UPDATE AR_ACH SET Credit_Card = 'N', Bank_Id = cb.Bank_Id, BankName = LEFT(ISNULL(bk.Description, ''), 30), Checking_Or_Savings = cb.Checking_Or_Savings,
        Bank_Account_Name = cb.Bank_Account_Name, Last_Four_Digits = cb.Last_Four_Digits, ACH_Direct_Token = cb.ACH_Direct_Token,
        Payment_Method_Id = cb.Payment_Method_Id, Card_Type = '', Card_Number = '', Expiration_Month = '', Expiration_Year = '', Name_On_Card = '',
        Description = @description, Hold_Date = @holdDate
    FROM AR_Customer_Bank cb LEFT JOIN AR_Bank bk ON bk.Bank_Id = cb.Bank_Id WHERE cb.Customer_Bank_Id = @customerBankId AND AR_ACH.ACH_Id = @achId
GO

-- A refund the gateway made of a transaction: a credit transaction of the same customer and payment method that
-- points back at it. The message says why none was recorded (unknown transaction, more than is left to refund).
CREATE PROCEDURE SEFT_ACH_Trans_Refund @achId int, @refundAmt money, @authCode varchar(40), @tranStatus varchar(20), @tranRef varchar(60),
    @tranMsg varchar(255), @userCode varchar(30), @returnMsg nvarchar(200) OUTPUT
AS
BEGIN
    DECLARE @amount money, @refunded money
    SELECT @amount = Amount FROM AR_ACH WHERE ACH_Id = @achId
    IF @amount IS NULL
    BEGIN
        SET @returnMsg = 'Transaction not found.'
        RETURN
    END
    SELECT @refunded = ISNULL(SUM(Amount), 0) FROM AR_ACH WHERE Previous_ACH_Id = @achId AND Is_Credit = 'Y'
    IF @refundAmt <= 0 OR @refunded + @refundAmt > @amount
    BEGIN
        SET @returnMsg = 'The refund is more than is left to refund on the transaction.'
        RETURN
    END
    INSERT INTO AR_ACH (Customer_Id, Amount, Description, Credit_Card, Type_UAIM, Misc_Account_Id, Submitted, Submit_Date, UserCode, Ready_To_Post,
        Hold_Date, Category_Id, Batch_Or_Live, Authorization_Code, Trace_Number, Trans_Reference, BankName, Bank_Account, Bank_Account_Name,
        Checking_Or_Savings, Card_Type, Card_Number, Expiration_Month, Expiration_Year, Name_On_Card, Payment_Method_Id, Last_Four_Digits,
        ACH_Direct_Token, Merchant_Id, Is_Sale, Is_Credit, Trans_Status, Trans_Message, Bank_Id, Previous_ACH_Id)
    SELECT Customer_Id, @refundAmt, LEFT('Refund: ' + Description, 100), Credit_Card, Type_UAIM, Misc_Account_Id, 'Y', GETDATE(), @userCode, 'N',
        CAST(GETDATE() AS date), Category_Id, Batch_Or_Live, @authCode, @tranRef, @tranRef, BankName, Bank_Account, Bank_Account_Name,
        Checking_Or_Savings, Card_Type, Card_Number, Expiration_Month, Expiration_Year, Name_On_Card, Payment_Method_Id, Last_Four_Digits,
        ACH_Direct_Token, Merchant_Id, 'N', 'Y', @tranStatus, @tranMsg, Bank_Id, ACH_Id
    FROM AR_ACH WHERE ACH_Id = @achId
    SET @returnMsg = ''
END
GO

-- ACHTransactionHandler.AddTransaction: ACH_Add's transaction with its status, job and (when given) invoice.
CREATE PROCEDURE SEFT_ACH_ADD @customer_number varchar(15), @description varchar(100), @credit_card varchar(1), @type_uaim varchar(1),
    @invoice_number int = 0, @misc_account_code varchar(20), @amount money, @submitted varchar(1), @submit_date datetime, @batch_code varchar(30),
    @usercode varchar(30), @ready_to_post varchar(1), @response_type varchar(1), @response_code varchar(10), @posted varchar(1), @hold_date datetime,
    @category_code varchar(10), @batch_or_live varchar(1), @authorization_code varchar(40) = '', @trace_number varchar(60) = '',
    @bankname varchar(30), @bank_account varchar(40), @bank_account_name varchar(60), @checking_or_savings varchar(1), @card_type varchar(10),
    @card_number varchar(40), @expiration_month varchar(2), @expiration_year varchar(4), @name_on_card varchar(60), @security_code varchar(10),
    @payment_method varchar(10), @customer_address varchar(100), @customer_postal varchar(20), @last_four varchar(4), @check_number varchar(30),
    @ach_direct_token varchar(60), @merchant_id varchar(20) = '', @is_sale varchar(1), @is_credit varchar(1), @transStatus varchar(20) = '',
    @jobNumber varchar(20) = '', @ach_id int OUTPUT
AS
BEGIN
    DECLARE @ach_invoice_id int
    EXEC ACH_Add @customer_number = @customer_number, @description = @description, @credit_card = @credit_card, @type_uaim = @type_uaim,
        @misc_account_code = @misc_account_code, @amount = @amount, @submitted = @submitted, @submit_Date = @submit_date, @batch_code = @batch_code,
        @usercode = @usercode, @ready_to_post = @ready_to_post, @response_type = @response_type, @response_code = @response_code, @posted = @posted,
        @hold_date = @hold_date, @category_code = @category_code, @batch_or_live = @batch_or_live, @authorization_code = @authorization_code,
        @trace_number = @trace_number, @bankname = @bankname, @bank_account = @bank_account, @bank_account_name = @bank_account_name,
        @checking_or_savings = @checking_or_savings, @card_type = @card_type, @card_number = @card_number, @expiration_month = @expiration_month,
        @expiration_year = @expiration_year, @name_on_Card = @name_on_card, @security_code = @security_code, @payment_method = @payment_method,
        @customer_address = @customer_address, @customer_postal = @customer_postal, @last_four = @last_four, @check_number = @check_number,
        @ach_direct_token = @ach_direct_token, @merchant_id = @merchant_id, @is_Sale = @is_sale, @is_credit = @is_credit, @ach_id = @ach_id OUTPUT
    UPDATE AR_ACH SET Trans_Status = ISNULL(NULLIF(@transStatus, ''), Trans_Status), Trans_Reference = ISNULL(@trace_number, ''),
        JobNumber = ISNULL(@jobNumber, '')
    WHERE ACH_Id = @ach_id
    IF @invoice_number > 0
        EXEC ACH_Invoice_Add @ach_id, @invoice_number, @amount, @ach_invoice_id OUTPUT
END
GO

-- The whole transaction rewritten (ACHTransactionHandler.UpdateTransaction; TransactionHandler.Update names the
-- second response and the merchant differently).
CREATE PROCEDURE ACH_Upd @ach_id int, @customer_number varchar(15), @description varchar(100), @credit_card varchar(1), @type_uaim varchar(1),
    @misc_account_code varchar(20), @amount money, @submitted varchar(1), @submit_date datetime, @batch_code varchar(30), @usercode varchar(30),
    @ready_to_post varchar(1), @response_type varchar(1), @response_code varchar(10), @posted varchar(1), @hold_date datetime,
    @category_code varchar(10), @batch_or_live varchar(1), @authorization_code varchar(40), @trace_number varchar(60), @bankname varchar(30),
    @bank_account varchar(40), @bank_account_name varchar(60), @checking_or_savings varchar(1), @card_type varchar(10), @card_number varchar(40),
    @expiration_month varchar(2), @expiration_year varchar(4), @name_on_card varchar(60), @security_code varchar(10), @payment_method varchar(10),
    @customer_address varchar(100), @customer_postal varchar(20), @voided varchar(1), @void_message varchar(255), @last_four varchar(4),
    @check_number varchar(30), @avs_response int = NULL, @second_code varchar(10) = NULL, @second_type varchar(1) = NULL, @second_date datetime = NULL,
    @ach_direct_token varchar(60), @merchantId varchar(20) = NULL, @jobNumber varchar(20) = NULL, @second_response_code varchar(10) = NULL,
    @second_response_type varchar(1) = NULL, @second_response_date datetime = NULL, @merchant_id varchar(20) = NULL
AS
    UPDATE AR_ACH SET Customer_Id = ISNULL((SELECT Customer_Id FROM AR_Customer WHERE Customer_Number = @customer_number), Customer_Id),
        Description = @description, Credit_Card = @credit_card, Type_UAIM = @type_uaim,
        Misc_Account_Id = ISNULL((SELECT MIN(Account_Id) FROM GL_Account WHERE Account_Code = @misc_account_code), 1), Amount = @amount,
        Submitted = @submitted, Submit_Date = CAST(@submit_date AS datetime), Batch_Code = @batch_code, UserCode = @usercode, Ready_To_Post = @ready_to_post,
        Response_Type = ISNULL(@response_type, ''), Response_Code = ISNULL(@response_code, ''), Posted = @posted, Hold_Date = CAST(@hold_date AS datetime),
        Category_Id = ISNULL((SELECT MIN(Category_Id) FROM AR_Category WHERE Category_Code = @category_code), 1), Batch_Or_Live = @batch_or_live,
        Authorization_Code = ISNULL(@authorization_code, ''), Trace_Number = ISNULL(@trace_number, ''), BankName = @bankname,
        Bank_Account = @bank_account, Bank_Account_Name = @bank_account_name, Checking_Or_Savings = @checking_or_savings, Card_Type = @card_type,
        Card_Number = @card_number, Expiration_Month = @expiration_month, Expiration_Year = @expiration_year, Name_On_Card = @name_on_card,
        Security_Code = @security_code, Payment_Method_Id = ISNULL((SELECT Payment_Method_Id FROM AR_Payment_Method WHERE Payment_Method_Code = @payment_method), 1),
        Customer_Address = @customer_address, Customer_PostalCode = @customer_postal, Voided = @voided, Void_Reason = ISNULL(@void_message, ''),
        Last_Four_Digits = @last_four, Check_Number = @check_number, AVS_Response = CAST(@avs_response AS int),
        Second_Response_Code = ISNULL(ISNULL(@second_code, @second_response_code), ''), Second_Response_Type = ISNULL(ISNULL(@second_type, @second_response_type), ''),
        Second_Response_Date = CAST(ISNULL(@second_date, @second_response_date) AS datetime), ACH_Direct_Token = ISNULL(@ach_direct_token, ''),
        Merchant_Id = ISNULL(ISNULL(@merchantId, @merchant_id), Merchant_Id), JobNumber = ISNULL(@jobNumber, JobNumber)
    WHERE ACH_Id = @ach_id
GO

CREATE PROCEDURE ACH_Invoice_Upd @ach_invoice_id int, @ach_id int, @invoice_number int, @amount money, @deposit_check_detail_id int
AS
    UPDATE AR_ACH_Invoice SET ACH_Id = @ach_id, Amount = @amount, Deposit_Check_Detail_Id = @deposit_check_detail_id,
        Invoice_Id = ISNULL((SELECT Invoice_Id FROM AR_Invoice WHERE Invoice_Number = @invoice_number), Invoice_Id)
    WHERE ACH_Invoice_Id = @ach_invoice_id
GO

-- Lookups (ACHMetadataHandler, AccountHandler, BranchHandler). Id 1 is the "none" row and is left out.
CREATE PROCEDURE SEFT_Get_ACH_ResponseCodes
AS
    SELECT Code, Name, Description FROM AR_ACH_Response_Code WHERE Provider = 'ACH' ORDER BY Code
GO

CREATE PROCEDURE SEFT_Get_ACH_IntegraPay_ResponseCodes
AS
    SELECT Code, Name, Description FROM AR_ACH_Response_Code WHERE Provider = 'IP' ORDER BY Code
GO

CREATE PROCEDURE Bank_Get
AS
    SELECT Bank_Id, ISNULL(Code, '') AS Code, ISNULL(Description, '') AS Description, ISNULL(Routing_Number, '') AS Routing_Number,
        ISNULL(Customer_Bank, 'N') AS Customer_Bank
    FROM AR_Bank WHERE Bank_Id > 1 ORDER BY Code
GO

CREATE PROCEDURE SEFT_Get_PaytmentMethods @IncludeInactive varchar(1) = 'N'
AS
    SELECT Payment_Method_Id, Payment_Method_Code, ISNULL(Description, '') AS Description
    FROM AR_Payment_Method WHERE Payment_Method_Id > 1 AND (@IncludeInactive = 'Y' OR Inactive <> 'Y') ORDER BY Payment_Method_Code
GO

CREATE PROCEDURE SEFT_Get_GLAccounts
AS
    SELECT Account_Id, Account_Code, Description, Account_Type_Code FROM GL_Account WHERE Account_Id > 1 ORDER BY Account_Code
GO

CREATE PROCEDURE SEFT_Get_CategoryCodes @IncludeInactive varchar(1) = 'N'
AS
    SELECT Category_Id, Category_Code, Description FROM AR_Category
    WHERE Category_Id > 1 AND (@IncludeInactive = 'Y' OR Inactive <> 'Y') ORDER BY Category_Code
GO

CREATE PROCEDURE SEFT_Branch_List @IncludeInactive varchar(1) = 'N'
AS
    SELECT Branch_Id AS BranchId, Branch_Code AS BranchCode, ISNULL(Description, '') AS BranchDescription FROM AR_Branch
    WHERE @IncludeInactive = 'Y' OR ISNULL(Inactive, 'N') <> 'Y' ORDER BY Branch_Code
GO

CREATE PROCEDURE SEFT_GetBranchInfoByMerchantID @merchantID varchar(20)
AS
    SELECT Branch_Id AS BranchId, Branch_Code AS BranchCode, ISNULL(Description, '') AS BranchDescription FROM AR_Branch
    WHERE ACH_Direct_MerchantId = @merchantID ORDER BY Branch_Code
GO

-- Customers (CustomerHandler): the primary billing address, open invoices, a transaction's invoices, billing addresses.
CREATE PROCEDURE SEFT_Get_CustomerInfo @CustNumber varchar(15)
AS
    SELECT cb.Business_Name, cb.Address_1, cb.Address_2, cb.GE1_Description, cb.GE2_Short, cb.GE3_Description, cb.Country_Id, cb.Phone_1,
        cu.Print_Cycle_Invoices
    FROM AR_Customer cu LEFT JOIN AR_Customer_Bill cb ON cb.Customer_Id = cu.Customer_Id AND cb.Is_Primary = 'Y'
    WHERE cu.Customer_Number = @CustNumber
GO

CREATE PROCEDURE SEFT_Get_Customer_Invoices @CustNumber varchar(15)
AS
    SELECT i.Invoice_Id, i.Invoice_Number, i.Invoice_Date, i.Net_Due, d.Description AS Inv_Desc_Code, i.Amount, i.Has_Pending_EFT
    FROM AR_Invoice i INNER JOIN AR_Customer cu ON cu.Customer_Id = i.Customer_Id
    LEFT JOIN AR_Invoice_Description d ON d.Inv_Desc_ID = i.Invoice_Description_Id
    WHERE cu.Customer_Number = @CustNumber AND i.Net_Due > 0
    ORDER BY i.Invoice_Date, i.Invoice_Number
GO

CREATE PROCEDURE SEFT_Get_InvoicesForTransaction @achId int
AS
    SELECT i.Invoice_Id, i.Invoice_Number, i.Invoice_Date, i.Net_Due, d.Description, ai.Amount
    FROM AR_ACH_Invoice ai INNER JOIN AR_Invoice i ON i.Invoice_Id = ai.Invoice_Id
    LEFT JOIN AR_Invoice_Description d ON d.Inv_Desc_ID = i.Invoice_Description_Id
    WHERE ai.ACH_Id = @achId
    ORDER BY i.Invoice_Number
GO

CREATE PROCEDURE SEFT_CustBillingAddr @CustNum varchar(15)
AS
    SELECT cb.Customer_Bill_Id, cb.Business_Name, cb.Address_1, cb.Address_2, cb.GE1_Description, cb.GE2_Short, cb.GE3_Description
    FROM AR_Customer_Bill cb INNER JOIN AR_Customer cu ON cu.Customer_Id = cb.Customer_Id
    WHERE cu.Customer_Number = @CustNum AND cb.Inactive <> 'Y'
    ORDER BY cb.Is_Primary DESC, cb.Customer_Bill_Id
GO

CREATE PROCEDURE SEFT_Customer_UpdatePrintCycleInvoice @CustNumber varchar(15), @Print_Cycle_Invoices varchar(1)
AS
    UPDATE AR_Customer SET Print_Cycle_Invoices = @Print_Cycle_Invoices WHERE Customer_Number = @CustNumber
GO

-- Refunds (RefundsHandler): the customer's credit memos with something left to refund.
CREATE PROCEDURE SEFT_Get_Customer_Credits @customerNumber varchar(15)
AS
    SELECT c.Credit_Id, c.Type_JSCO, c.Credit_Number AS Credit_number, c.Description, c.Credit_Date AS credit_date, c.Amount,
        c.Amount - c.Used_Amount AS Balance, c.Customer_Site_Id
    FROM AR_Credit c INNER JOIN AR_Customer cu ON cu.Customer_Id = c.Customer_Id
    WHERE cu.Customer_Number = @customerNumber AND c.Credit_Id > 1 AND c.Amount - c.Used_Amount > 0
    ORDER BY c.Credit_Date, c.Credit_Number
GO

-- Bank deposits (DepositHandler); the bank is named by its code.
CREATE PROCEDURE Deposit_ADD @description varchar(60), @bank_account_code varchar(20), @deposit_date datetime, @amount money, @items int,
    @reconciled varchar(1), @deposit_id int OUTPUT
AS
BEGIN
    INSERT INTO GL_Deposit (Description, Bank_Id, Deposit_Date, Amount, Items, Reconciled)
    VALUES (@description, ISNULL((SELECT MIN(Bank_Id) FROM AR_Bank WHERE Code = @bank_account_code), 1), @deposit_date, @amount, @items, @reconciled)
    SET @deposit_id = SCOPE_IDENTITY()
END
GO

CREATE PROCEDURE Deposit_UPD @deposit_id int, @description varchar(60), @bank_account_code varchar(20), @deposit_date datetime, @amount money,
    @items int, @reconciled varchar(1)
AS
    UPDATE GL_Deposit SET Description = @description, Bank_Id = ISNULL((SELECT MIN(Bank_Id) FROM AR_Bank WHERE Code = @bank_account_code), 1),
        Deposit_Date = @deposit_date, Amount = @amount, Items = @items, Reconciled = @reconciled
    WHERE Deposit_Id = @deposit_id
GO

CREATE PROCEDURE Deposit_DEL @deposit_id int
AS
    DELETE FROM GL_Deposit WHERE Deposit_Id = @deposit_id
GO

-- A deposit entered in the register (reg type DEP, the branch as reference): the bank's account debited and cash
-- credited with its amount. A deposit that is not single joins the branch's DEP register of the day.
CREATE PROCEDURE Deposit_Register_Add @deposit_id int, @description varchar(60), @deposit_date datetime, @amount money, @branch_code varchar(10),
    @single_deposit varchar(1)
AS
BEGIN
    DECLARE @register int
    SELECT TOP 1 @register = Register_Number FROM GL_Posting
    WHERE @single_deposit <> 'Y' AND Reg_Type = 'DEP' AND Reference = @branch_code AND CAST(Start_Time AS date) = CAST(GETDATE() AS date)
    ORDER BY Posting_Id DESC
    IF @register IS NULL
    BEGIN
        INSERT INTO GL_Posting (Description, User_Code, Reference, Reg_Type, Start_Time, End_Time)
        VALUES (@description, '', @branch_code, 'DEP', GETDATE(), GETDATE())
        SET @register = SCOPE_IDENTITY()
        UPDATE GL_Posting SET Register_Number = Posting_Id WHERE Posting_Id = @register
    END
    INSERT INTO GL_Register (Register_Number, Reg_Type, Account_Id, Date, Debit, Credit, Description)
    SELECT @register, 'DEP', ISNULL((SELECT MIN(g.Account_Id) FROM GL_Account g WHERE g.Account_Code = bk.Account_Code), s.Cash_Account_Id),
        @deposit_date, @amount, 0, @description
    FROM GL_Deposit d INNER JOIN AR_Bank bk ON bk.Bank_Id = d.Bank_Id CROSS JOIN AR_Setup_GL s WHERE d.Deposit_Id = @deposit_id
    INSERT INTO GL_Register (Register_Number, Reg_Type, Account_Id, Date, Debit, Credit, Description)
    SELECT @register, 'DEP', s.Cash_Account_Id, @deposit_date, 0, @amount, @description FROM AR_Setup_GL s
    UPDATE GL_Deposit SET Register_Number = @register WHERE Deposit_Id = @deposit_id
END
GO

-- The dispute cache (DisputeHandler): one row per gateway dispute token, on the transaction with the dispute's
-- trace number (ACH_Id 1 when no transaction has it); a document on the dispute with its token.
CREATE PROCEDURE ACH_Dispute_Cache @Merchant_Id varchar(20), @Trace_Number varchar(60), @Status_Code int, @Dispute_Token varchar(60),
    @Dispute_Number varchar(30), @Last_Updated datetime, @Due_Date datetime, @Dispute_Amount money
AS
BEGIN
    DECLARE @ach_id int
    SELECT @ach_id = MIN(ACH_Id) FROM AR_ACH WHERE Trace_Number = @Trace_Number AND ACH_Id > 1
    IF EXISTS (SELECT 1 FROM AR_ACH_Dispute WHERE Dispute_Token = @Dispute_Token)
        UPDATE AR_ACH_Dispute SET ACH_Id = ISNULL(@ach_id, 1), Merchant_Id = @Merchant_Id, Status_Code = @Status_Code, Dispute_Number = @Dispute_Number,
            Last_Updated = @Last_Updated, Due_Date = @Due_Date, Dispute_Amount = @Dispute_Amount
        WHERE Dispute_Token = @Dispute_Token
    ELSE
        INSERT INTO AR_ACH_Dispute (ACH_Id, Merchant_Id, Status_Code, Dispute_Token, Dispute_Number, Last_Updated, Due_Date, Dispute_Amount)
        VALUES (ISNULL(@ach_id, 1), @Merchant_Id, @Status_Code, @Dispute_Token, @Dispute_Number, @Last_Updated, @Due_Date, @Dispute_Amount)
END
GO

CREATE PROCEDURE ACH_Document_Cache @Document_Token varchar(60), @Dispute_Token varchar(60), @Upload_Date datetime, @Description varchar(255),
    @Filename varchar(255), @User_Code varchar(30)
AS
BEGIN
    DECLARE @dispute_id int
    SELECT @dispute_id = MIN(Dispute_Id) FROM AR_ACH_Dispute WHERE Dispute_Token = @Dispute_Token
    IF EXISTS (SELECT 1 FROM AR_ACH_Document WHERE Document_Token = @Document_Token)
        UPDATE AR_ACH_Document SET Dispute_Id = ISNULL(@dispute_id, 1), Dispute_Token = @Dispute_Token, Upload_Date = @Upload_Date,
            Description = @Description, Filename = @Filename, User_Code = @User_Code
        WHERE Document_Token = @Document_Token
    ELSE
        INSERT INTO AR_ACH_Document (Document_Token, Dispute_Id, Dispute_Token, Description, Filename, User_Code, Upload_Date)
        VALUES (@Document_Token, ISNULL(@dispute_id, 1), @Dispute_Token, @Description, @Filename, @User_Code, @Upload_Date)
END
GO

-- Reconciliation history (Data.PaymentCompanies.DataService): a run is created with its window and start, then
-- gets its end and outcome; the next window follows the latest run of the payment company.
CREATE PROCEDURE SEFT_NextReconciliationTimings @paymentCompanyId int
AS
    SELECT TOP 1 ReconcileId, PaymentCompanyId, TransactionStartTime, TransactionEndTime, Status
    FROM SEFT_Reconciliation WHERE PaymentCompanyId = @paymentCompanyId ORDER BY ReconcileId DESC
GO

CREATE PROCEDURE SEFT_CreateReconRecord @paymentCompanyId int, @transStartTime datetime, @transEndTime datetime, @reconStartTime datetime,
    @reconcileId int OUTPUT
AS
BEGIN
    INSERT INTO SEFT_Reconciliation (PaymentCompanyId, TransactionStartTime, TransactionEndTime, Status, ReconcileStartedOn)
    VALUES (@paymentCompanyId, @transStartTime, @transEndTime, CAST(0 AS bit), @reconStartTime)
    SET @reconcileId = SCOPE_IDENTITY()
END
GO

CREATE PROCEDURE SEFT_UpdateReconStartTime @reconcileId int, @transEndTime datetime = NULL, @reconStartTime datetime
AS
    UPDATE SEFT_Reconciliation SET TransactionEndTime = ISNULL(@transEndTime, TransactionEndTime), ReconcileStartedOn = @reconStartTime
    WHERE ReconcileId = @reconcileId
GO

CREATE PROCEDURE SEFT_UpdateReconStatus @reconcileId int, @reconEndTime datetime, @status bit, @reason varchar(500)
AS
    UPDATE SEFT_Reconciliation SET ReconcileEndedOn = @reconEndTime, Status = @status, Reason = @reason WHERE ReconcileId = @reconcileId
GO

-- The latest end of a window that was reconciled completely.
CREATE PROCEDURE SEFT_GetLastReconciliationTime @lastReconciliationTime datetime OUTPUT
AS
    SELECT @lastReconciliationTime = MAX(TransactionEndTime) FROM SEFT_Reconciliation WHERE Status = CAST(1 AS bit)
GO

-- The automation settings (GeneralDataService.GetApplicationSettings).
CREATE PROCEDURE SEFT_Application_Settings_Get
AS
    SELECT TOP 1 Automate_Submit_Trans, Automate_Post_Trans, Automate_Previously_Funded_Post_Trans, LastUpdatedUserCode
    FROM SEFT_Application_Settings ORDER BY Setting_Id
GO
