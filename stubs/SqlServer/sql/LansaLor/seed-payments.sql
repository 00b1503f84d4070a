-- Stand-in for SQL Server: demo data for the payment tables. The main branch's merchant is a Forte location on the
-- Forte stand-in (stubs/Forte, 127.0.0.1:8601); card and EFT payment methods, and one per card type the portal
-- offers (its card type list joins AR_Setup_CC.Description to the payment method code); the general ledger accounts and an open
-- accounting period the postings use; customer C2001 with open invoices and a credit memo for the payment library's
-- own jobs. The EFT licence flag (SS_Setup_Modules.Use_EFT_API) stays off.
INSERT INTO AR_Payment_Method (Payment_Method_Id, Payment_Method_Code, Description, Web_Enabled) VALUES
    (1, '', 'None', 'N'), (2, 'CC', 'Credit card', 'Y'), (3, 'EFT', 'Bank transfer (EFT)', 'Y'),
    (4, 'Visa', 'Visa', 'Y'), (5, 'MasterCard', 'MasterCard', 'Y'), (6, 'Amex', 'American Express', 'Y'), (7, 'Discover', 'Discover', 'Y');
INSERT INTO AR_ACH_Direct (ACH_Direct_Id, Merchant_Id, Merchant_Name, Provider_Name, Login, Secure_Key, Organization_Id, Options, Test_Service,
    Batch_Description, CC_Invoice_Msg, ACH_Invoice_Msg, CC_Payment_Method_Id, Payment_Method_Id) VALUES
    (1, '400101', 'Lansa Security Services', 'FORTE', 'lansa-api', 'lansa-key', '400100',
     '{"BaseUrlLive":"http://127.0.0.1:8601/api/v3","BaseUrlTest":"http://127.0.0.1:8601/api/v3","CheckoutUrlLive":"http://127.0.0.1:8601/checkout/v2/js","CheckoutUrlTest":"http://127.0.0.1:8601/checkout/v2/js"}',
     'Y', 'LANSA', 'Card payment', 'EFT payment', 2, 3);
UPDATE AR_Branch SET ACH_Direct_MerchantId = '400101' WHERE Branch_Id = 1;
INSERT INTO AR_Setup_CC (Card_ID, Card_Code, Description) VALUES (1, 'VISA', 'Visa'), (2, 'MAST', 'MasterCard'), (3, 'AMER', 'Amex'),
    (4, 'DISC', 'Discover');
INSERT INTO AR_Bank (Bank_Id, Code, Description, Routing_Number, Account_Code) VALUES (1, '', 'None', '', '');
INSERT INTO GL_Accounting_Period (Start_Date, End_Date, Status) VALUES ('2020-01-01', '2099-12-31', 'O');
INSERT INTO GL_Account (Account_Id, Account_Code, Description, Account_Type_Code) VALUES (1, '', 'None', ''), (2, '1000', 'Cash at bank', 'A'),
    (3, '1200', 'Accounts receivable', 'A'), (4, '2100', 'Unapplied cash', 'L'), (5, '2200', 'Advance deposits', 'L'), (6, '4900', 'Refunds', 'I');
INSERT INTO AR_Category (Category_Id, Category_Code, Description) VALUES (1, '', 'None'), (2, 'MON', 'Monitoring');
INSERT INTO AR_Setup_GL (Setup_GL_Id, Adv_Dep_Id, Unap_Cash_Id, AR_Account_Id, Cash_Account_Id) VALUES (1, 5, 4, 3, 2);
INSERT INTO GL_Posting_Lock VALUES (1);
UPDATE AR_Invoice SET AR_Account_Id = 3, Posting_Date = Invoice_Date;
-- The "none" rows the postings point at.
INSERT INTO AR_Deposit_Batch (Deposit_Batch_Id, Description) VALUES (1, '');
INSERT INTO AR_Deposit_Check (Deposit_Check_Id, Deposit_Batch_Id, Register_Number) VALUES (1, 1, 0);
INSERT INTO AR_Deposit_Check_Detail (Deposit_Check_Detail_Id, Deposit_Check_Id, Deposit_Batch_Id, Invoice_Id) VALUES (1, 1, 1, 0);
INSERT INTO AR_Unapplied_Cash (Unapplied_Cash_Id, Deposit_Check_Id, Customer_Id) VALUES (1, 1, 1);
INSERT INTO AR_Advance_Deposit (Advance_Deposit_Id, Deposit_Check_Id, Customer_Id) VALUES (1, 1, 1);
INSERT INTO AR_Credit (Credit_Id, Credit_Number, Customer_Id) VALUES (1, 0, 1);
INSERT INTO AR_ACH (ACH_Id, Customer_Id, Trans_Status) VALUES (1, 1, '');
-- Customer C2001 and its open invoices (100.00 due on each) and a 50.00 credit memo.
INSERT INTO AR_Customer (Customer_Id, Customer_Number, Customer_Name, Print_Customer_Number, Branch_Id) VALUES
    (10, 'C2001', 'Northside Alarms Pty Ltd', 'C2001', 1);
INSERT INTO AR_Customer_Bill (Customer_Bill_Id, Customer_Id, Business_Name, First_Name, Last_Name, Address_1, Address_2, GE1_Description, GE2_Short,
    GE2_Description, GE3_Description, Phone_1, E_Mail) VALUES
    (10, 10, 'Northside Alarms Pty Ltd', 'Sam', 'North', '9 North Rd', '', 'Chatswood', 'NSW', 'New South Wales', '2067', '02 9444 1000', 'sam@example.com');
INSERT INTO AR_Customer_Site (Customer_Site_Id, Customer_Id, Customer_Bill_Id, Site_Number, Business_Name, Address_1, GE1_Description, GE2_Short) VALUES
    (10, 10, 10, 'S1', 'Northside Office', '9 North Rd', 'Chatswood', 'NSW');
INSERT INTO AR_Invoice (Invoice_Id, Invoice_Number, Customer_Id, Customer_Bill_Id, Invoice_Date, Aging_Date, Posting_Date, Amount, Net_Due, Memo,
    AR_Account_Id)
    SELECT 100 + n, 200000 + n, 10, 10, '2026-11-01', '2026-12-01', '2026-11-01', 100, 100, 'November monitoring', 3 FROM generate_series(1, 9) n;
INSERT INTO AR_Credit (Credit_Id, Credit_Number, Customer_Id, Description, Credit_Date, Amount, Customer_Site_Id) VALUES
    (10, 300001, 10, 'Overpayment credit', '2026-11-15', 50, 10);
