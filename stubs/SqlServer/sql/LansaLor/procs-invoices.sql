-- Stand-in for SQL Server: the stored procedures of the invoice pages and the master account's customer overview,
-- in T-SQL, run by the stand-in's interpreter. Each is written from what its callers pass and read back.

-- The company's GST/HST number for the tax line of an invoice (SWSBill Invoices.GetGSTNumber).
CREATE PROCEDURE WS_AP_Setup_GET
AS
    SELECT GST_Number FROM AR_Setup_Defaults WHERE Setup_Defaults_Id = 1
GO

-- The payments and credits applied to one invoice, oldest first (invoices/Invoice.aspx through
-- SWSBill Payments.PaymentsAndCredits): date, how it was paid, check number and amount applied.
CREATE PROCEDURE Invoice_Payments_Get @Invoice_ID int
AS
    SELECT [date] = dc.Transaction_Date, pm.Payment_Method_Code, dc.Check_Number, d.Amount
    FROM AR_Deposit_Check_Detail d
    INNER JOIN AR_Deposit_Check dc ON dc.Deposit_Check_Id = d.Deposit_Check_Id
    LEFT OUTER JOIN AR_Payment_Method pm ON pm.Payment_Method_Id = dc.Payment_Method_Id
    WHERE d.Invoice_Id = @Invoice_ID
    ORDER BY dc.Transaction_Date, d.Deposit_Check_Detail_Id
GO

-- A customer's ledger in date order (SWSSrv CustomerLedger, which inserts it into a table variable):
-- Trans_Type starts with a one-character sort code and a space ("0 Invoice" adds to the balance,
-- "2 Payment" takes from it); RunningTotal is worked out by the caller.
CREATE PROCEDURE Customer_Ledger @Customer_Id int
AS
    SELECT Trans_Type = '0 Invoice', Trans_Date = i.Invoice_Date, Trans_Description = 'Invoice ' + CAST(i.Invoice_Number AS varchar(15)) + ISNULL(' - ' + i.Memo, ''),
        Total = i.Amount, Amount = i.Amount, RunningTotal = 0
    FROM AR_Invoice i
    WHERE i.Customer_Id = @Customer_Id
    UNION ALL
    SELECT '2 Payment', dc.Transaction_Date, ISNULL(pm.Description, 'Payment') + ISNULL(' ' + dc.Check_Number, '') + ' -> '
        + ISNULL((SELECT CAST(MIN(i.Invoice_Number) AS varchar(15)) FROM AR_Deposit_Check_Detail d INNER JOIN AR_Invoice i ON i.Invoice_Id = d.Invoice_Id
                  WHERE d.Deposit_Check_Id = dc.Deposit_Check_Id), 'unapplied'),
        dc.Amount, dc.Amount, 0
    FROM AR_Deposit_Check dc
    LEFT OUTER JOIN AR_Payment_Method pm ON pm.Payment_Method_Id = dc.Payment_Method_Id
    WHERE dc.Customer_Id = @Customer_Id
    ORDER BY 2, 1
GO

-- Adds a note to a customer (customers/_default.aspx, "Add Note"); hands back the new note's id.
CREATE PROCEDURE Customer_Notes_ADD @Customer_Id int, @Customer_Site_Id int, @customer_sys_Id int, @Notes varchar(max),
    @Username varchar(50), @timestamp datetime, @access_lvl int, @edit_usercode varchar(60), @Edit_Date datetime,
    @Customer_Notes_Id int OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO AR_Customer_Notes (Customer_Id, Customer_Site_Id, Customer_System_Id, Notes, UserCode, Entered_Date, Access_Level,
        Edit_UserCode, Edit_Date)
    VALUES (@Customer_Id, @Customer_Site_Id, @customer_sys_Id, @Notes, @Username, @timestamp, @access_lvl, @edit_usercode, @Edit_Date)
    SET @Customer_Notes_Id = SCOPE_IDENTITY()
END
GO
