-- Stand-in for SQL Server: the company database's payment procedures that PaymentProcessing (PaymentClient, the postings and
-- the transaction queue) calls, in T-SQL, run by the stand-in's interpreter. Each is written from what its callers
-- pass and read back. Codes (payment method, account, category, bank) are looked up to their ids; an unknown
-- code gives id 1, the "none" row.

-- Stored cards (CreditCardHandler): by ordinal, id and customer number first.
CREATE PROCEDURE Customer_CCs_Get @Customer_Number varchar(15)
AS
    SELECT cc.Customer_CC_Id, cu.Customer_Number, ISNULL(cc.Card_Type, ''), ISNULL(cc.Card_Number, ''), ISNULL(cc.Expiration_Month, ''),
        ISNULL(cc.Expiration_Year, ''), ISNULL(cc.Account_Name, ''), ISNULL(pm.Payment_Method_Code, ''), ISNULL(cc.Customer_Address, ''),
        ISNULL(cc.Customer_PostalCode, ''), ISNULL(cc.Security_Code, ''), ISNULL(cc.UsedForAutoProcess, 'N'), cc.Auto_Process_Day,
        ISNULL(cc.Last_Four_Digits, ''), ISNULL(cc.ACH_Direct_Token, ''), ISNULL(cc.UsedForNonRecurAuto, 'N'), ISNULL(cc.MaxNonRecurAmount, 0),
        cc.Days_Past_Invoice_To_Hold, cc.Customer_Bill_Id
    FROM AR_Customer_CC cc INNER JOIN AR_Customer cu ON cu.Customer_Id = cc.Customer_Id
    LEFT JOIN AR_Payment_Method pm ON pm.Payment_Method_Id = cc.Payment_Method_Id
    WHERE cu.Customer_Number = @Customer_Number
    ORDER BY cc.Customer_CC_Id
GO

CREATE PROCEDURE Customer_CC_Refresh @Customer_CC_Id int
AS
    SELECT cu.Customer_Number, ISNULL(cc.Card_Type, ''), ISNULL(cc.Card_Number, ''), ISNULL(cc.Expiration_Month, ''),
        ISNULL(cc.Expiration_Year, ''), ISNULL(cc.Account_Name, ''), ISNULL(pm.Payment_Method_Code, ''), ISNULL(cc.Customer_Address, ''),
        ISNULL(cc.Customer_PostalCode, ''), ISNULL(cc.Security_Code, ''), ISNULL(cc.UsedForAutoProcess, 'N'), cc.Auto_Process_Day,
        ISNULL(cc.Last_Four_Digits, ''), ISNULL(cc.ACH_Direct_Token, ''), ISNULL(cc.UsedForNonRecurAuto, 'N'), ISNULL(cc.MaxNonRecurAmount, 0),
        cc.Days_Past_Invoice_To_Hold, cc.Customer_Bill_Id
    FROM AR_Customer_CC cc INNER JOIN AR_Customer cu ON cu.Customer_Id = cc.Customer_Id
    LEFT JOIN AR_Payment_Method pm ON pm.Payment_Method_Id = cc.Payment_Method_Id
    WHERE cc.Customer_CC_Id = @Customer_CC_Id
GO

-- A new card of the customer; its merchant is the one of the customer's branch.
CREATE PROCEDURE Customer_CC_Add @Customer_Number varchar(15), @card_type varchar(10), @card_number varchar(40) = '',
    @expiration_month varchar(2), @expiration_year varchar(4), @account_name varchar(60), @payment_method varchar(10),
    @customer_address varchar(100), @customer_postalcode varchar(20), @security_code varchar(10), @auto_process varchar(1),
    @auto_day int, @last_four varchar(4), @ach_direct_token varchar(60), @UsedForNonRecurAuto varchar(1), @MaxNonRecurAmount float,
    @days_past_invoice_to_hold int, @customer_bill_id int, @customer_cc_id int OUTPUT
AS
BEGIN
    INSERT INTO AR_Customer_CC (Customer_Id, Card_Type, Card_Number, Expiration_Month, Expiration_Year, Account_Name, Payment_Method_Id,
        Customer_Address, Customer_PostalCode, Security_Code, UsedForAutoProcess, Auto_Process_Day, Last_Four_Digits, ACH_Direct_Token,
        UsedForNonRecurAuto, MaxNonRecurAmount, Days_Past_Invoice_To_Hold, Customer_Bill_Id, Merchant_Id)
    SELECT cu.Customer_Id, @card_type, @card_number, @expiration_month, @expiration_year, @account_name,
        ISNULL((SELECT Payment_Method_Id FROM AR_Payment_Method WHERE Payment_Method_Code = @payment_method), 1),
        @customer_address, @customer_postalcode, @security_code, @auto_process, @auto_day, @last_four, @ach_direct_token,
        @UsedForNonRecurAuto, @MaxNonRecurAmount, @days_past_invoice_to_hold, CASE WHEN @customer_bill_id > 0 THEN @customer_bill_id ELSE 1 END,
        b.ACH_Direct_MerchantId
    FROM AR_Customer cu INNER JOIN AR_Branch b ON b.Branch_Id = cu.Branch_Id
    WHERE cu.Customer_Number = @Customer_Number
    IF @@ROWCOUNT = 0
        RAISERROR('Customer %s not found.', 16, 1, @Customer_Number)
    SET @customer_cc_id = SCOPE_IDENTITY()
END
GO

CREATE PROCEDURE Customer_CC_Upd @customer_cc_id int, @Customer_Number varchar(15), @card_type varchar(10), @card_number varchar(40) = '',
    @expiration_month varchar(2), @expiration_year varchar(4), @account_name varchar(60), @payment_method varchar(10),
    @customer_address varchar(100), @customer_postalcode varchar(20), @security_code varchar(10), @auto_process varchar(1),
    @auto_day int, @last_four varchar(4), @ach_direct_token varchar(60), @UsedForNonRecurAuto varchar(1), @MaxNonRecurAmount float,
    @days_past_invoice_to_hold int, @customer_bill_id int
AS
    UPDATE AR_Customer_CC SET Card_Type = @card_type, Card_Number = @card_number, Expiration_Month = @expiration_month,
        Expiration_Year = @expiration_year, Account_Name = @account_name,
        Payment_Method_Id = ISNULL((SELECT Payment_Method_Id FROM AR_Payment_Method WHERE Payment_Method_Code = @payment_method), 1),
        Customer_Address = @customer_address, Customer_PostalCode = @customer_postalcode, Security_Code = @security_code,
        UsedForAutoProcess = @auto_process, Auto_Process_Day = @auto_day, Last_Four_Digits = @last_four, ACH_Direct_Token = @ach_direct_token,
        UsedForNonRecurAuto = @UsedForNonRecurAuto, MaxNonRecurAmount = @MaxNonRecurAmount, Days_Past_Invoice_To_Hold = @days_past_invoice_to_hold,
        Customer_Bill_Id = CASE WHEN @customer_bill_id > 0 THEN @customer_bill_id ELSE 1 END
    WHERE Customer_CC_Id = @customer_cc_id
GO

CREATE PROCEDURE Customer_CC_Del @customer_cc_id int
AS
    DELETE FROM AR_Customer_CC WHERE Customer_CC_Id = @customer_cc_id
GO

-- Stored bank accounts (BankHandler): by ordinal. Refresh has the customer number first and the routing number at 2.
CREATE PROCEDURE Customer_Banks_Get @Customer_Number varchar(15)
AS
    SELECT cb.Customer_Bank_Id, cu.Customer_Number, ISNULL(b.Code, ''), ISNULL(cb.Account_Number, ''), ISNULL(cb.Prenote_Required, 'N'),
        ISNULL(cb.Prenote_Done, 'N'), ISNULL(cb.Checking_Or_Savings, 'C'), ISNULL(pm.Payment_Method_Code, ''), ISNULL(cb.Bank_Account_Name, ''),
        ISNULL(cb.UsedForAutoProcess, 'N'), cb.Auto_Process_Day, ISNULL(cb.Last_Four_Digits, ''), ISNULL(cb.Scanned, 'N'),
        ISNULL(cb.ACH_Direct_Token, ''), ISNULL(cb.UsedForNonRecurAuto, 'N'), ISNULL(cb.MaxNonRecurAmount, 0), cb.Days_Past_Invoice_To_Hold, cb.Customer_Bill_Id
    FROM AR_Customer_Bank cb INNER JOIN AR_Customer cu ON cu.Customer_Id = cb.Customer_Id
    LEFT JOIN AR_Bank b ON b.Bank_Id = cb.Bank_Id LEFT JOIN AR_Payment_Method pm ON pm.Payment_Method_Id = cb.Payment_Method_Id
    WHERE cu.Customer_Number = @Customer_Number
    ORDER BY cb.Customer_Bank_Id
GO

CREATE PROCEDURE Customer_Bank_Refresh @Customer_Bank_Id int
AS
    SELECT cu.Customer_Number, ISNULL(b.Code, ''), ISNULL(b.Routing_Number, ''), ISNULL(cb.Account_Number, ''), ISNULL(cb.Prenote_Required, 'N'),
        ISNULL(cb.Prenote_Done, 'N'), ISNULL(cb.Checking_Or_Savings, 'C'), ISNULL(pm.Payment_Method_Code, ''), ISNULL(cb.Bank_Account_Name, ''),
        ISNULL(cb.UsedForAutoProcess, 'N'), cb.Auto_Process_Day, ISNULL(cb.Last_Four_Digits, ''), ISNULL(cb.Scanned, 'N'),
        ISNULL(cb.ACH_Direct_Token, ''), ISNULL(cb.UsedForNonRecurAuto, 'N'), ISNULL(cb.MaxNonRecurAmount, 0), cb.Days_Past_Invoice_To_Hold, cb.Customer_Bill_Id
    FROM AR_Customer_Bank cb INNER JOIN AR_Customer cu ON cu.Customer_Id = cb.Customer_Id
    LEFT JOIN AR_Bank b ON b.Bank_Id = cb.Bank_Id LEFT JOIN AR_Payment_Method pm ON pm.Payment_Method_Id = cb.Payment_Method_Id
    WHERE cb.Customer_Bank_Id = @Customer_Bank_Id
GO

CREATE PROCEDURE Customer_Bank_Add @Customer_Number varchar(15), @Bank_Code varchar(20), @account_number varchar(40) = '',
    @prenote_required varchar(1), @prenote_done varchar(1), @checking_or_savings varchar(1), @payment_method varchar(10),
    @bank_account_name varchar(60), @auto_process varchar(1), @auto_day int, @last_four varchar(4), @scanned varchar(1),
    @ach_direct_token varchar(60), @UsedForNonRecurAuto varchar(1), @MaxNonRecurAmount float, @days_past_invoice_to_hold int,
    @customer_bill_id int, @customer_bank_id int OUTPUT
AS
BEGIN
    INSERT INTO AR_Customer_Bank (Customer_Id, Bank_Id, Account_Number, Prenote_Required, Prenote_Done, Checking_Or_Savings, Payment_Method_Id,
        Bank_Account_Name, UsedForAutoProcess, Auto_Process_Day, Last_Four_Digits, Scanned, ACH_Direct_Token, UsedForNonRecurAuto,
        MaxNonRecurAmount, Days_Past_Invoice_To_Hold, Customer_Bill_Id)
    SELECT cu.Customer_Id, ISNULL((SELECT MIN(Bank_Id) FROM AR_Bank WHERE Code = @Bank_Code), 1), @account_number, @prenote_required,
        @prenote_done, @checking_or_savings, ISNULL((SELECT Payment_Method_Id FROM AR_Payment_Method WHERE Payment_Method_Code = @payment_method), 1),
        @bank_account_name, @auto_process, @auto_day, @last_four, @scanned, @ach_direct_token, @UsedForNonRecurAuto, @MaxNonRecurAmount,
        @days_past_invoice_to_hold, CASE WHEN @customer_bill_id > 0 THEN @customer_bill_id ELSE 1 END
    FROM AR_Customer cu WHERE cu.Customer_Number = @Customer_Number
    IF @@ROWCOUNT = 0
        RAISERROR('Customer %s not found.', 16, 1, @Customer_Number)
    SET @customer_bank_id = SCOPE_IDENTITY()
END
GO

CREATE PROCEDURE Customer_Bank_Upd @customer_bank_id int, @Customer_Number varchar(15), @Bank_Code varchar(20), @account_number varchar(40) = '',
    @prenote_required varchar(1), @prenote_done varchar(1), @checking_or_savings varchar(1), @payment_method varchar(10),
    @bank_account_name varchar(60), @auto_process varchar(1), @auto_day int, @last_four varchar(4), @ach_direct_token varchar(60),
    @UsedForNonRecurAuto varchar(1), @MaxNonRecurAmount float, @days_past_invoice_to_hold int, @customer_bill_id int
AS
    UPDATE AR_Customer_Bank SET Bank_Id = ISNULL((SELECT MIN(Bank_Id) FROM AR_Bank WHERE Code = @Bank_Code), 1), Account_Number = @account_number,
        Prenote_Required = @prenote_required, Prenote_Done = @prenote_done, Checking_Or_Savings = @checking_or_savings,
        Payment_Method_Id = ISNULL((SELECT Payment_Method_Id FROM AR_Payment_Method WHERE Payment_Method_Code = @payment_method), 1),
        Bank_Account_Name = @bank_account_name, UsedForAutoProcess = @auto_process, Auto_Process_Day = @auto_day, Last_Four_Digits = @last_four,
        ACH_Direct_Token = @ach_direct_token, UsedForNonRecurAuto = @UsedForNonRecurAuto, MaxNonRecurAmount = @MaxNonRecurAmount,
        Days_Past_Invoice_To_Hold = @days_past_invoice_to_hold, Customer_Bill_Id = CASE WHEN @customer_bill_id > 0 THEN @customer_bill_id ELSE 1 END
    WHERE Customer_Bank_Id = @customer_bank_id
GO

CREATE PROCEDURE Customer_Bank_Del @customer_bank_id int
AS
    DELETE FROM AR_Customer_Bank WHERE Customer_Bank_Id = @customer_bank_id
GO

-- A bank (routing number) of the bank table; the new id comes back.
CREATE PROCEDURE Bank_Add @bank_code varchar(20), @description varchar(50), @routing_number varchar(20), @account_code varchar(20),
    @next_check int = 0, @customerbank varchar(1) = 'N', @check_form varchar(20) = '', @base_currency varchar(10) = '', @Bank_Id int OUTPUT
AS
BEGIN
    INSERT INTO AR_Bank (Code, Description, Routing_Number, Account_Code, Next_Check, Customer_Bank, Check_Form, Base_Currency)
    VALUES (@bank_code, @description, @routing_number, @account_code, @next_check, @customerbank, @check_form, @base_currency)
    SET @Bank_Id = SCOPE_IDENTITY()
END
GO

-- The customer's gateway customer token for a provider scope (one per customer and scope).
CREATE PROCEDURE Customer_Token_SET @Customer_Number varchar(15), @Provider_Scope varchar(60), @Customer_Token varchar(60)
AS
BEGIN
    DECLARE @Customer_Id int
    SELECT @Customer_Id = Customer_Id FROM AR_Customer WHERE Customer_Number = @Customer_Number
    IF @Customer_Id IS NULL
        RAISERROR('Customer %s not found.', 16, 1, @Customer_Number)
    IF EXISTS (SELECT 1 FROM AR_ACH_Customer WHERE Customer_Id = @Customer_Id AND Provider_Scope = @Provider_Scope)
        UPDATE AR_ACH_Customer SET Customer_Token = @Customer_Token WHERE Customer_Id = @Customer_Id AND Provider_Scope = @Provider_Scope
    ELSE
        INSERT INTO AR_ACH_Customer (Customer_Id, Provider_Scope, Customer_Token) VALUES (@Customer_Id, @Provider_Scope, @Customer_Token)
END
GO

CREATE PROCEDURE Edit_Log_Add @usercode varchar(30), @tablename varchar(60), @edit_type_aud varchar(10), @keyfield varchar(60),
    @keydata varchar(60), @systemcomm varchar(255) = '', @comments varchar(255) = '', @edit_column varchar(60) = '', @old_data varchar(255) = '',
    @new_data varchar(255) = ''
AS
    INSERT INTO SS_Edit_Log (User_Code, Table_Name, Edit_Type_AUD, Key_Field, Key_Data, System_Comments, Comments, Edit_Column, Old_Data, New_Data)
    VALUES (@usercode, @tablename, @edit_type_aud, @keyfield, @keydata, @systemcomm, @comments, @edit_column, @old_data, @new_data)
GO

-- An EFT transaction (AR_ACH row) of the customer; READY until it is submitted.
CREATE PROCEDURE ACH_Add @customer_number varchar(15), @description varchar(100), @credit_card varchar(1), @type_uaim varchar(1),
    @misc_account_code varchar(20), @amount money, @submitted varchar(1), @submit_Date datetime, @batch_code varchar(30), @usercode varchar(30),
    @ready_to_post varchar(1), @response_type varchar(1), @response_code varchar(10), @posted varchar(1), @hold_date datetime,
    @category_code varchar(10), @batch_or_live varchar(1), @authorization_code varchar(40) = '', @trace_number varchar(60) = '',
    @bankname varchar(30), @bank_account varchar(40), @bank_account_name varchar(60), @checking_or_savings varchar(1), @card_type varchar(10),
    @card_number varchar(40), @expiration_month varchar(2), @expiration_year varchar(4), @name_on_Card varchar(60), @security_code varchar(10),
    @payment_method varchar(10), @customer_address varchar(100), @customer_postal varchar(20), @last_four varchar(4), @check_number varchar(30),
    @ach_direct_token varchar(60), @merchant_id varchar(20) = '', @is_Sale varchar(1), @is_credit varchar(1), @ach_id int OUTPUT
AS
BEGIN
    INSERT INTO AR_ACH (Customer_Id, Description, Credit_Card, Type_UAIM, Misc_Account_Id, Amount, Submitted, Submit_Date, Batch_Code, UserCode,
        Ready_To_Post, Response_Type, Response_Code, Posted, Hold_Date, Category_Id, Batch_Or_Live, Authorization_Code, Trace_Number, BankName,
        Bank_Account, Bank_Account_Name, Checking_Or_Savings, Card_Type, Card_Number, Expiration_Month, Expiration_Year, Name_On_Card,
        Security_Code, Payment_Method_Id, Customer_Address, Customer_PostalCode, Last_Four_Digits, Check_Number, ACH_Direct_Token, Merchant_Id,
        Is_Sale, Is_Credit, Trans_Status, Bank_Id)
    SELECT cu.Customer_Id, @description, @credit_card, @type_uaim, ISNULL((SELECT MIN(Account_Id) FROM GL_Account WHERE Account_Code = @misc_account_code), 1),
        @amount, @submitted, CASE WHEN @submit_Date > '1900-01-01' THEN @submit_Date END, @batch_code, @usercode, @ready_to_post,
        ISNULL(@response_type, ''), ISNULL(@response_code, ''), @posted, CASE WHEN @hold_date > '1900-01-01' THEN @hold_date ELSE CAST(GETDATE() AS date) END,
        ISNULL((SELECT MIN(Category_Id) FROM AR_Category WHERE Category_Code = @category_code), 1), @batch_or_live, ISNULL(@authorization_code, ''),
        ISNULL(@trace_number, ''), @bankname, @bank_account, @bank_account_name, @checking_or_savings, @card_type, @card_number, @expiration_month,
        @expiration_year, @name_on_Card, @security_code, ISNULL((SELECT Payment_Method_Id FROM AR_Payment_Method WHERE Payment_Method_Code = @payment_method), 1),
        @customer_address, @customer_postal, @last_four, @check_number, ISNULL(@ach_direct_token, ''), ISNULL(NULLIF(@merchant_id, ''), b.ACH_Direct_MerchantId),
        @is_Sale, @is_credit, CASE WHEN @submitted = 'Y' THEN 'SUBMITTED' ELSE 'READY' END,
        CASE WHEN @credit_card = 'Y' THEN 1 ELSE ISNULL((SELECT MIN(Bank_Id) FROM AR_Bank WHERE Code = @bankname), 1) END
    FROM AR_Customer cu INNER JOIN AR_Branch b ON b.Branch_Id = cu.Branch_Id
    WHERE cu.Customer_Number = @customer_number
    IF @@ROWCOUNT = 0
        RAISERROR('Customer %s not found.', 16, 1, @customer_number)
    SET @ach_id = SCOPE_IDENTITY()
END
GO

-- An invoice the transaction pays; the invoice then has an EFT pending.
CREATE PROCEDURE ACH_Invoice_Add @ach_id int, @invoice_number int, @amount money, @ach_invoice_id int OUTPUT
AS
BEGIN
    DECLARE @Invoice_Id int
    SELECT @Invoice_Id = Invoice_Id FROM AR_Invoice WHERE Invoice_Number = @invoice_number
    IF @Invoice_Id IS NULL
        RETURN 1
    INSERT INTO AR_ACH_Invoice (ACH_Id, Invoice_Id, Amount) VALUES (@ach_id, @Invoice_Id, @amount)
    SET @ach_invoice_id = SCOPE_IDENTITY()
    UPDATE AR_Invoice SET Has_Pending_EFT = 'Y' WHERE Invoice_Id = @Invoice_Id
END
GO

-- The gateway's answer; a transaction that already has one keeps it and takes this one as its second response.
CREATE PROCEDURE ACH_Response @ach_id int, @response_type varchar(1), @response_code varchar(10), @readytopost varchar(1),
    @authcode varchar(40) = '', @trace_number varchar(60) = '', @card_type varchar(10) = '', @last_four varchar(4) = '',
    @exp_month varchar(2) = '', @exp_year varchar(4) = ''
AS
BEGIN
    IF EXISTS (SELECT 1 FROM AR_ACH WHERE ACH_Id = @ach_id AND ISNULL(Response_Code, '') <> '')
        UPDATE AR_ACH SET Second_Response_Type = @response_type, Second_Response_Code = @response_code, Second_Response_Date = GETDATE()
        WHERE ACH_Id = @ach_id
    ELSE
        UPDATE AR_ACH SET Response_Type = @response_type, Response_Code = @response_code WHERE ACH_Id = @ach_id
    UPDATE AR_ACH SET Ready_To_Post = @readytopost, Authorization_Code = ISNULL(@authcode, ''), Trace_Number = ISNULL(@trace_number, ''),
        Card_Type = CASE WHEN ISNULL(@card_type, '') <> '' THEN @card_type ELSE Card_Type END,
        Last_Four_Digits = CASE WHEN ISNULL(@last_four, '') <> '' THEN @last_four ELSE Last_Four_Digits END,
        Expiration_Month = CASE WHEN ISNULL(@exp_month, '') <> '' THEN @exp_month ELSE Expiration_Month END,
        Expiration_Year = CASE WHEN ISNULL(@exp_year, '') <> '' THEN @exp_year ELSE Expiration_Year END
    WHERE ACH_Id = @ach_id
END
GO

CREATE PROCEDURE SEFT_ACH_Trans_Submitted @ach_id int, @Submitted varchar(1), @trans_reference varchar(60), @trans_status varchar(20),
    @trans_message varchar(255)
AS
    UPDATE AR_ACH SET Submitted = @Submitted, Submit_Date = GETDATE(), Trans_Reference = ISNULL(@trans_reference, ''),
        Trans_Status = @trans_status, Trans_Message = ISNULL(@trans_message, '')
    WHERE ACH_Id = @ach_id
GO

-- One AR_ACH row with its customer, branch, first invoice and codes, as the transaction handlers read it.
CREATE PROCEDURE SEFT_Get_ACHTransactionByID @achId int = NULL, @traceNumber varchar(60) = NULL
AS
    SELECT TOP 1 a.ACH_Id, BranchName = b.Description, b.Branch_Code, cu.Customer_Number, cu.Customer_Name, a.Amount, a.Type_UAIM,
        Invoice_Number = CAST(ISNULL((SELECT MIN(i.Invoice_Number) FROM AR_ACH_Invoice ai INNER JOIN AR_Invoice i ON i.Invoice_Id = ai.Invoice_Id
            WHERE ai.ACH_Id = a.ACH_Id), 0) AS varchar(15)),
        Net_Due = (SELECT SUM(i.Net_Due) FROM AR_ACH_Invoice ai INNER JOIN AR_Invoice i ON i.Invoice_Id = ai.Invoice_Id WHERE ai.ACH_Id = a.ACH_Id),
        a.Response_Type, a.Response_Code, a.Posted, a.Last_Four_Digits, a.ACH_Direct_Token, a.Payment_Method_Id, pm.Payment_Method_Code,
        a.Card_Type, a.Merchant_Id, a.Expiration_Month, a.Expiration_Year, a.Name_On_Card, a.Card_Number, a.Submitted, a.Submit_Date, a.Hold_Date,
        a.Voided, a.Void_Reason, a.Authorization_Code, a.Trans_Status, a.Trans_Message, a.Trans_Reference, a.Trace_Number, a.Ready_To_Post,
        a.Is_Credit, a.SettledDate, a.Inactive, cat.Category_Code, gl.Account_Code, a.Checking_Or_Savings, a.Bank_Account_Name,
        Routing_Number = ISNULL(bk.Routing_Number, ''), a.Batch_Or_Live, TransDesc = a.Description, a.Batch_Code, a.UserCode, a.Credit_Card,
        a.BankName, a.Bank_Account, a.Security_Code, a.Customer_Address, a.Customer_PostalCode, a.Check_Number, a.Is_Sale, a.AVS_Response,
        a.Second_Response_Code, a.Second_Response_Type, a.Second_Response_Date, a.ZDeposit_Check_Id, a.JobNumber
    FROM AR_ACH a INNER JOIN AR_Customer cu ON cu.Customer_Id = a.Customer_Id
    INNER JOIN AR_Branch b ON b.Branch_Id = cu.Branch_Id
    LEFT JOIN AR_Payment_Method pm ON pm.Payment_Method_Id = a.Payment_Method_Id
    LEFT JOIN AR_Category cat ON cat.Category_Id = a.Category_Id
    LEFT JOIN GL_Account gl ON gl.Account_Id = a.Misc_Account_Id
    LEFT JOIN AR_Bank bk ON bk.Bank_Id = a.Bank_Id
    WHERE a.ACH_Id = @achId OR (@achId IS NULL AND a.Trace_Number = @traceNumber)
    ORDER BY a.ACH_Id DESC
GO

CREATE PROCEDURE SEFT_Get_ACHTransactionByTraceNumber @traceNumber varchar(60)
AS
    EXEC SEFT_Get_ACHTransactionByID NULL, @traceNumber
GO

-- Postings (PostPayments, PostRefunds, PostPreviouslyFundedPayments). A batch code names one deposit batch.
CREATE PROCEDURE ACH_Batch_Get @batchcode varchar(30)
AS
    SELECT Batch_Code, Submit_Date, Submitted_By, Returned, Post_Date, Posted_By, Deposit_Batch_Id, ISNULL(Archive_File, ''), Type_CAB, Closed,
        ISNULL(Branch_Code, ''), Hold_Date, ISNULL(Merchant_Id, '')
    FROM AR_ACH_Batch WHERE Batch_Code = @batchcode
GO

CREATE PROCEDURE ACH_Batch_ADD @batchcode varchar(30), @submit_date datetime, @submitted_by varchar(30), @returned varchar(1), @post_date datetime,
    @posted_by varchar(30), @deposit_batch_id int, @archive_file varchar(100), @type_cab varchar(1), @closed varchar(1), @branch varchar(10),
    @holdback datetime, @merchantid varchar(20)
AS
    INSERT INTO AR_ACH_Batch (Batch_Code, Submit_Date, Submitted_By, Returned, Post_Date, Posted_By, Deposit_Batch_Id, Archive_File, Type_CAB,
        Closed, Branch_Code, Hold_Date, Merchant_Id)
    VALUES (@batchcode, @submit_date, @submitted_by, @returned, @post_date, @posted_by, @deposit_batch_id, @archive_file, @type_cab, @closed,
        @branch, @holdback, @merchantid)
GO

CREATE PROCEDURE Deposit_Batch_ADD @description varchar(60), @date datetime, @tape_total money, @entered_amount money, @memo varchar(100),
    @ready_to_deposit varchar(1), @check_21 varchar(1) = 'N', @created_by varchar(30), @deposit_batch_id int OUTPUT
AS
BEGIN
    INSERT INTO AR_Deposit_Batch (Description, Date, Tape_Total, Entered_Amount, Memo, Ready_To_Deposit, Check_21, Created_By)
    VALUES (@description, @date, @tape_total, @entered_amount, @memo, @ready_to_deposit, @check_21, @created_by)
    SET @deposit_batch_id = SCOPE_IDENTITY()
END
GO

-- A posting run; its id is also its register number. Posting_End registers the deposit checks left unregistered.
CREATE PROCEDURE Posting_Start @description varchar(100), @usercode varchar(30), @reference varchar(60), @reg_type varchar(4), @posting_id int OUTPUT
AS
BEGIN
    INSERT INTO GL_Posting (Description, User_Code, Reference, Reg_Type, Start_Time) VALUES (@description, @usercode, @reference, @reg_type, GETDATE())
    SET @posting_id = SCOPE_IDENTITY()
    UPDATE GL_Posting SET Register_Number = Posting_Id WHERE Posting_Id = @posting_id
END
GO

CREATE PROCEDURE Posting_End @Posting_Id int
AS
BEGIN
    DECLARE @check int
    SELECT TOP 1 @check = Deposit_Check_Id FROM AR_Deposit_Check WHERE Register_Number IS NULL AND Deposit_Check_Id > 1
    WHILE @check IS NOT NULL
    BEGIN
        EXEC Register_Deposit_Check @check, @Posting_Id
        SET @check = NULL
        SELECT TOP 1 @check = Deposit_Check_Id FROM AR_Deposit_Check WHERE Register_Number IS NULL AND Deposit_Check_Id > 1
    END
    UPDATE GL_Posting SET End_Time = GETDATE() WHERE Posting_Id = @Posting_Id
END
GO

CREATE PROCEDURE Posting_Error @posting_id int, @errorcode varchar(20), @description varchar(255)
AS
    UPDATE GL_Posting SET Description = LEFT(Description + ' Error ' + @errorcode + ': ' + @description, 100) WHERE Posting_Id = @posting_id
GO

-- The register lines of a deposit check: cash debited with the check's amount, and per detail the receivables
-- (invoice), unapplied cash, advance deposit or the detail's own account credited.
CREATE PROCEDURE Register_Deposit_Check @deposit_check_id int, @posting_id int
AS
BEGIN
    DECLARE @register int, @reg_type varchar(4)
    SELECT @register = Register_Number, @reg_type = Reg_Type FROM GL_Posting WHERE Posting_Id = @posting_id
    INSERT INTO GL_Register (Register_Number, Reg_Type, Account_Id, Date, Debit, Credit, Description, Deposit_Check_Id, Customer_Id)
    SELECT @register, @reg_type, s.Cash_Account_Id, c.Transaction_Date, c.Amount, 0, c.Memo, c.Deposit_Check_Id, c.Customer_Id
    FROM AR_Deposit_Check c CROSS JOIN AR_Setup_GL s WHERE c.Deposit_Check_Id = @deposit_check_id
    INSERT INTO GL_Register (Register_Number, Reg_Type, Account_Id, Date, Debit, Credit, Description, Deposit_Check_Id, Customer_Id)
    SELECT @register, @reg_type, CASE d.Type_UAIM WHEN 'I' THEN i.AR_Account_Id WHEN 'U' THEN s.Unap_Cash_Id WHEN 'A' THEN s.Adv_Dep_Id
        ELSE d.Misc_Inc_Account_Id END, c.Transaction_Date, 0, d.Amount, c.Memo, c.Deposit_Check_Id, c.Customer_Id
    FROM AR_Deposit_Check_Detail d INNER JOIN AR_Deposit_Check c ON c.Deposit_Check_Id = d.Deposit_Check_Id
    INNER JOIN AR_Invoice i ON i.Invoice_Id = d.Invoice_Id CROSS JOIN AR_Setup_GL s
    WHERE d.Deposit_Check_Id = @deposit_check_id
    UPDATE AR_Deposit_Check SET Register_Number = @register WHERE Deposit_Check_Id = @deposit_check_id
END
GO

-- The register the deposit check is in, registering it in the open posting if it is not yet.
CREATE PROCEDURE Get_Register_For_Deposit_Check @deposit_check_id int, @register_number int OUTPUT
AS
BEGIN
    DECLARE @posting_id int
    SELECT @register_number = Register_Number FROM AR_Deposit_Check WHERE Deposit_Check_Id = @deposit_check_id
    IF @register_number IS NULL
    BEGIN
        SELECT TOP 1 @posting_id = Posting_Id FROM GL_Posting WHERE End_Time IS NULL ORDER BY Posting_Id DESC
        IF @posting_id IS NULL
            RETURN 1
        EXEC Register_Deposit_Check @deposit_check_id, @posting_id
        SELECT @register_number = Register_Number FROM AR_Deposit_Check WHERE Deposit_Check_Id = @deposit_check_id
    END
END
GO

-- 0 when the register's debits and credits agree.
CREATE PROCEDURE Register_Balance_Check @register_number int, @errorcode int OUTPUT, @errordescription nvarchar(255) OUTPUT
AS
BEGIN
    IF (SELECT ISNULL(SUM(Debit), 0) - ISNULL(SUM(Credit), 0) FROM GL_Register WHERE Register_Number = @register_number) = 0
    BEGIN
        SET @errorcode = 0
        SET @errordescription = ''
    END
    ELSE
    BEGIN
        SET @errorcode = 1
        SET @errordescription = 'Register is out of balance.'
    END
END
GO

CREATE PROCEDURE Deposit_Check_ADD @deposit_batch_id int, @transaction_date datetime, @payment_method_code varchar(10) = NULL, @type_cveo varchar(1),
    @customer_number varchar(15), @vendor_code varchar(15) = '', @employee_code varchar(15) = '', @other varchar(60) = '', @check_number varchar(30),
    @check_date datetime, @amount money, @memo varchar(100), @branch_code varchar(10), @has_image varchar(1) = 'N', @deposit_check_id int OUTPUT
AS
BEGIN
    INSERT INTO AR_Deposit_Check (Deposit_Batch_Id, Transaction_Date, Payment_Method_Id, Type_CVEO, Customer_Id, Vendor_Code, Employee_Code, Other,
        Check_Number, Check_Date, Amount, Memo, Branch_Id, Has_Image)
    VALUES (@deposit_batch_id, @transaction_date, ISNULL((SELECT Payment_Method_Id FROM AR_Payment_Method WHERE Payment_Method_Code = @payment_method_code), 1),
        @type_cveo, ISNULL((SELECT Customer_Id FROM AR_Customer WHERE Customer_Number = @customer_number), 1), @vendor_code, @employee_code,
        @other, @check_number, @check_date, @amount, @memo, ISNULL((SELECT MIN(Branch_Id) FROM AR_Branch WHERE Branch_Code = @branch_code), 1), @has_image)
    SET @deposit_check_id = SCOPE_IDENTITY()
END
GO

-- A line of a deposit check. An invoice line ('I') pays the invoice: its payment grows and its net due falls by the amount.
CREATE PROCEDURE Deposit_Check_Detail_ADD @deposit_batch_id int, @deposit_check_id int, @type_uaim varchar(1), @unapplied_cash_id int = 1,
    @advance_deposit_id int = 1, @invoice_number int = 0, @income_account_code varchar(20) = '', @amount money, @category_code varchar(10) = '',
    @check_detail_id int OUTPUT
AS
BEGIN
    DECLARE @Invoice_Id int
    IF @type_uaim = 'I'
        SELECT @Invoice_Id = Invoice_Id FROM AR_Invoice WHERE Invoice_Number = @invoice_number
    INSERT INTO AR_Deposit_Check_Detail (Deposit_Check_Id, Deposit_Batch_Id, Type_UAIM, Unapplied_Cash_Id, Advance_Deposit_Id, Invoice_Id,
        Misc_Inc_Account_Id, Amount, Category_Id)
    VALUES (@deposit_check_id, @deposit_batch_id, @type_uaim, CASE WHEN @unapplied_cash_id > 0 THEN @unapplied_cash_id ELSE 1 END,
        CASE WHEN @advance_deposit_id > 0 THEN @advance_deposit_id ELSE 1 END, ISNULL(@Invoice_Id, 1),
        ISNULL((SELECT MIN(Account_Id) FROM GL_Account WHERE Account_Code = @income_account_code), 1), @amount,
        ISNULL((SELECT MIN(Category_Id) FROM AR_Category WHERE Category_Code = @category_code), 1))
    SET @check_detail_id = SCOPE_IDENTITY()
    IF @Invoice_Id IS NOT NULL
        UPDATE AR_Invoice SET Payment = Payment + @amount, Net_Due = Net_Due - @amount WHERE Invoice_Id = @Invoice_Id
END
GO

CREATE PROCEDURE Unapplied_Cash_ADD @deposit_check_id int, @customer_number varchar(15), @deposit_date datetime, @amount money,
    @used_amount money = 0, @unapplied_cash_id int OUTPUT
AS
BEGIN
    INSERT INTO AR_Unapplied_Cash (Deposit_Check_Id, Customer_Id, Deposit_Date, Amount, Used_Amount, Branch_Id)
    SELECT @deposit_check_id, Customer_Id, @deposit_date, @amount, @used_amount, Branch_Id FROM AR_Customer WHERE Customer_Number = @customer_number
    SET @unapplied_cash_id = SCOPE_IDENTITY()
END
GO

CREATE PROCEDURE Advance_Deposit_ADD @deposit_check_id int, @customer_number varchar(15), @deposit_date datetime, @job_number varchar(20) = '',
    @amount money, @used_amount money = 0, @advance_deposit_id int OUTPUT
AS
BEGIN
    INSERT INTO AR_Advance_Deposit (Deposit_Check_Id, Customer_Id, Deposit_Date, Amount, Used_Amount, Branch_Id, Job_Number)
    SELECT @deposit_check_id, Customer_Id, @deposit_date, @amount, @used_amount, Branch_Id, ISNULL(@job_number, '')
    FROM AR_Customer WHERE Customer_Number = @customer_number
    SET @advance_deposit_id = SCOPE_IDENTITY()
END
GO

CREATE PROCEDURE Unapplied_Cash_Detail_ADD @unapplied_cash_id int, @date datetime, @type_aim varchar(1), @advance_deposit_id int = 1,
    @invoice_number int = 0, @income_account_code varchar(20) = '', @amount money, @category_code varchar(10) = '', @reversed varchar(1) = 'N',
    @usercode varchar(30), @unapplied_cash_detail_id int OUTPUT
AS
BEGIN
    INSERT INTO AR_Unapplied_Cash_Detail (Unapplied_Cash_Id, Date, Type_AIM, Advance_Deposit_Id, Invoice_Id, Misc_Inc_Account_Id, Amount,
        Category_Id, Reversed, User_Code)
    VALUES (@unapplied_cash_id, @date, @type_aim, @advance_deposit_id, ISNULL((SELECT Invoice_Id FROM AR_Invoice WHERE Invoice_Number = @invoice_number), 1),
        ISNULL((SELECT MIN(Account_Id) FROM GL_Account WHERE Account_Code = @income_account_code), 1), @amount,
        ISNULL((SELECT MIN(Category_Id) FROM AR_Category WHERE Category_Code = @category_code), 1), @reversed, @usercode)
    SET @unapplied_cash_detail_id = SCOPE_IDENTITY()
END
GO

CREATE PROCEDURE Advance_Deposit_Detail_ADD @advance_deposit_id int, @date datetime, @type_uim varchar(1), @unapplied_cash_id int = 1,
    @invoice_number int = 0, @income_account_code varchar(20) = '', @amount money, @category_code varchar(10) = '', @reversed varchar(1) = 'N',
    @usercode varchar(30), @advance_deposit_detail_id int OUTPUT
AS
BEGIN
    INSERT INTO AR_Advance_Deposit_Detail (Advance_Deposit_Id, Date, Type_UIM, Unapplied_Cash_Id, Invoice_Id, Misc_Inc_Account_Id, Amount,
        Category_Id, Reversed, User_Code)
    VALUES (@advance_deposit_id, @date, @type_uim, @unapplied_cash_id, ISNULL((SELECT Invoice_Id FROM AR_Invoice WHERE Invoice_Number = @invoice_number), 1),
        ISNULL((SELECT MIN(Account_Id) FROM GL_Account WHERE Account_Code = @income_account_code), 1), @amount,
        ISNULL((SELECT MIN(Category_Id) FROM AR_Category WHERE Category_Code = @category_code), 1), @reversed, @usercode)
    SET @advance_deposit_detail_id = SCOPE_IDENTITY()
END
GO

-- The invoices an EFT transaction pays, with what is still due on each.
CREATE PROCEDURE SEFT_Get_ACH_Invoices @ach_id int
AS
    SELECT ai.ACH_Invoice_Id, i.Invoice_Number, ai.Amount, InvNetDue = i.Net_Due, ai.Deposit_Check_Detail_Id
    FROM AR_ACH_Invoice ai INNER JOIN AR_Invoice i ON i.Invoice_Id = ai.Invoice_Id
    WHERE ai.ACH_Id = @ach_id ORDER BY ai.ACH_Invoice_Id
GO

CREATE PROCEDURE SEFT_Get_ACH_Invoices_ZTrans @ach_id int
AS
    EXEC SEFT_Get_ACH_Invoices @ach_id
GO

CREATE PROCEDURE SEFT_Update_ACH_Invoice @ach_invoice_id int, @deposit_check_detail_id int
AS
    UPDATE AR_ACH_Invoice SET Deposit_Check_Detail_Id = @deposit_check_detail_id WHERE ACH_Invoice_Id = @ach_invoice_id
GO

-- The customer's balance: what its invoices still have due, less its unused unapplied cash.
CREATE PROCEDURE Customer_Age @customer_number varchar(15), @status int = 0
AS
    UPDATE AR_Customer SET Balance = ISNULL((SELECT SUM(i.Net_Due) FROM AR_Invoice i WHERE i.Customer_Id = AR_Customer.Customer_Id), 0)
        - ISNULL((SELECT SUM(u.Amount - u.Used_Amount) FROM AR_Unapplied_Cash u WHERE u.Customer_Id = AR_Customer.Customer_Id), 0)
    WHERE Customer_Number = @customer_number
GO

CREATE PROCEDURE ACH_Post @ACH_Id int, @Deposit_Check_Id int
AS
    UPDATE AR_ACH SET Posted = 'Y', Ready_To_Post = 'N', Deposit_Check_Id = @Deposit_Check_Id WHERE ACH_Id = @ACH_Id
GO

CREATE PROCEDURE ACH_ZPost @ach_id int, @deposit_check_id int
AS
    UPDATE AR_ACH SET ZDeposit_Check_Id = @deposit_check_id WHERE ACH_Id = @ach_id
GO

CREATE PROCEDURE Collection_Event_ADD @customer_number varchar(15), @collection_status_code varchar(10), @collection_activity_code varchar(30),
    @collection_activity_id int, @posting_date datetime, @usercode varchar(30), @description varchar(100), @balance money, @payment money,
    @collection_event_id int OUTPUT
AS
BEGIN
    INSERT INTO AR_Collection_Event (Customer_Id, Collection_Status_Code, Collection_Activity_Code, Collection_Activity_Id, Posting_Date, User_Code,
        Description, Balance, Payment)
    SELECT Customer_Id, @collection_status_code, @collection_activity_code, @collection_activity_id, @posting_date, @usercode, @description,
        @balance, @payment
    FROM AR_Customer WHERE Customer_Number = @customer_number
    IF @@ROWCOUNT = 0
        RAISERROR('Customer %s not found.', 16, 1, @customer_number)
    SET @collection_event_id = SCOPE_IDENTITY()
END
GO

-- A refund line of a credit memo.
CREATE PROCEDURE Credit_Detail_ADD @credit_id int, @date datetime, @type_im varchar(1), @invoice_number int = 0, @income_account_code varchar(20) = '',
    @amount money, @category_code varchar(10) = '', @reversed varchar(1) = 'N', @usercode varchar(30), @credit_detail_id int OUTPUT
AS
BEGIN
    INSERT INTO AR_Credit_Detail (Credit_Id, Date, Type_IM, Invoice_Id, Misc_Inc_Account_Id, Amount, Category_Id, Reversed, User_Code)
    VALUES (@credit_id, @date, @type_im, ISNULL((SELECT Invoice_Id FROM AR_Invoice WHERE Invoice_Number = @invoice_number), 1),
        ISNULL((SELECT MIN(Account_Id) FROM GL_Account WHERE Account_Code = @income_account_code), 1), @amount,
        ISNULL((SELECT MIN(Category_Id) FROM AR_Category WHERE Category_Code = @category_code), 1), @reversed, @usercode)
    SET @credit_detail_id = SCOPE_IDENTITY()
END
GO

-- The transaction queue (TransactionController): a record lock per table and code, held until released;
-- 0 when another holds it.
CREATE PROCEDURE SEFT_LockTable_Acquire @tableName varchar(60), @code varchar(60), @userCode varchar(30), @lockTime datetime,
    @form varchar(60) = '', @description varchar(100) = '', @tableOrProc varchar(1) = 'T', @applicationId varchar(10) = '', @lockTableId int OUTPUT
AS
BEGIN
    IF EXISTS (SELECT 1 FROM SS_Lock_Table WHERE Table_Name = @tableName AND Code = @code)
    BEGIN
        SET @lockTableId = 0
        RETURN 1
    END
    INSERT INTO SS_Lock_Table (Table_Name, Code, User_Code, Lock_Time, Form, Description, Table_Or_Proc, Application_Id)
    VALUES (@tableName, @code, @userCode, @lockTime, @form, @description, @tableOrProc, @applicationId)
    SET @lockTableId = SCOPE_IDENTITY()
END
GO

CREATE PROCEDURE SEFT_LockTable_Release @tableName varchar(60), @code varchar(60)
AS
    DELETE FROM SS_Lock_Table WHERE Table_Name = @tableName AND Code = @code
GO

CREATE PROCEDURE ACH_Invoice_Del @ach_invoice_id int
AS
    DELETE FROM AR_ACH_Invoice WHERE ACH_Invoice_Id = @ach_invoice_id
GO
