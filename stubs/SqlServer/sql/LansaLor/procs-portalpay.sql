-- Stand-in for SQL Server: the procedures the portal's payment pages call (SWSBill/CreditCard, CustomerBank),
-- in T-SQL, run by the stand-in's interpreter. Each is written from what its callers pass and read back.

-- One stored card, by column name.
CREATE PROCEDURE web_Customer_CC_Refresh @customer_cc_id int
AS
    SELECT cu.Customer_Number, ISNULL(cc.Account_Name, '') AS Account_Name, cc.Auto_Process_Day,
        ISNULL(cc.Customer_Address, '') AS Customer_Address, ISNULL(cc.Customer_PostalCode, '') AS Customer_PostalCode,
        ISNULL(cc.Card_Number, '') AS Card_Number, ISNULL(cc.Card_Type, '') AS Card_Type, ISNULL(cc.Expiration_Month, '') AS Expiration_Month,
        ISNULL(cc.Expiration_Year, '') AS Expiration_Year, ISNULL(cc.Last_Four_Digits, '') AS Last_Four_Digits,
        ISNULL(cc.UsedForAutoProcess, 'N') AS UsedForAutoProcess, ISNULL(cc.ACH_Direct_Token, '') AS ACH_Direct_Token,
        ISNULL(cc.UsedForNonRecurAuto, 'N') AS UsedForNonRecurAuto, ISNULL(cc.MaxNonRecurAmount, 0) AS MaxNonRecurAmount,
        ISNULL(pm.Payment_Method_Code, '') AS Payment_Method_Code, ISNULL(cc.Print_Cycle_Invoices, 'N') AS Print_Cycle_Invoices
    FROM AR_Customer_CC cc INNER JOIN AR_Customer cu ON cu.Customer_Id = cc.Customer_Id
    LEFT JOIN AR_Payment_Method pm ON pm.Payment_Method_Id = cc.Payment_Method_Id
    WHERE cc.Customer_CC_Id = @customer_cc_id
GO

-- One stored bank account, by column name; Code is the bank's routing code, Description its name.
CREATE PROCEDURE web_Customer_Bank_Refresh @customer_bank_id int
AS
    SELECT cu.Customer_Number, ISNULL(cb.Account_Number, '') AS Account_Number, ISNULL(cb.ACH_Direct_Token, '') AS ACH_Direct_Token,
        cb.Auto_Process_Day, ISNULL(cb.UsedForAutoProcess, 'N') AS UsedForAutoProcess, ISNULL(cb.Bank_Account_Name, '') AS Bank_Account_Name,
        ISNULL(b.Description, '') AS Description, ISNULL(cb.Checking_Or_Savings, 'C') AS Checking_Or_Savings,
        ISNULL(cb.Last_Four_Digits, '') AS Last_Four_Digits, ISNULL(pm.Payment_Method_Code, '') AS Payment_Method_Code,
        ISNULL(cb.Prenote_Done, 'N') AS PreNote_Done, ISNULL(cb.Prenote_Required, 'N') AS PreNote_Required, ISNULL(b.Code, '') AS Code,
        ISNULL(cb.Scanned, 'N') AS Scanned, ISNULL(cb.Print_Cycle_Invoices, 'N') AS Print_Cycle_Invoices
    FROM AR_Customer_Bank cb INNER JOIN AR_Customer cu ON cu.Customer_Id = cb.Customer_Id
    LEFT JOIN AR_Bank b ON b.Bank_Id = cb.Bank_Id LEFT JOIN AR_Payment_Method pm ON pm.Payment_Method_Id = cb.Payment_Method_Id
    WHERE cb.Customer_Bank_Id = @customer_bank_id
GO

-- The customer's card payments still waiting in the queue (not submitted, voided or posted).
CREATE PROCEDURE WS_PendingCCAmount_Customer @customerId int, @amount money OUTPUT
AS
    SELECT @amount = ISNULL(SUM(Amount), 0) FROM AR_ACH
    WHERE Customer_Id = @customerId AND Credit_Card = 'Y' AND Submitted = 'N' AND Voided = 'N' AND Posted = 'N'
GO

-- Those waiting card payments are charged to another of the customer's cards.
CREATE PROCEDURE Web_Customer_CC_ReassignPending @creditCardId int, @customerId int
AS
    UPDATE AR_ACH SET Card_Type = cc.Card_Type, Card_Number = cc.Card_Number, Expiration_Month = cc.Expiration_Month,
        Expiration_Year = cc.Expiration_Year, Name_On_Card = cc.Account_Name, Last_Four_Digits = cc.Last_Four_Digits,
        ACH_Direct_Token = cc.ACH_Direct_Token, Customer_Address = cc.Customer_Address, Customer_PostalCode = cc.Customer_PostalCode
    FROM AR_Customer_CC cc
    WHERE cc.Customer_CC_Id = @creditCardId AND cc.Customer_Id = @customerId AND AR_ACH.Customer_Id = @customerId
        AND AR_ACH.Credit_Card = 'Y' AND AR_ACH.Submitted = 'N' AND AR_ACH.Voided = 'N' AND AR_ACH.Posted = 'N'
GO
