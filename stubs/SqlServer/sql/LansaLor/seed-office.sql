-- Stand-in for SQL Server: demo data for PaymentProcessing's back-office handlers. The East branch and its Forte merchant
-- 440101 (a location of its own on the Forte stand-in, 127.0.0.1:8601), customer C4001 with three invoices, two
-- credit memos, a stored card and bank, and six EFT transactions (card and bank, ready, approved, settled,
-- one inactive); ACH response codes of both code lists and the automation settings (all off).
INSERT INTO AR_Branch (Branch_Id, Branch_Code, Description) VALUES (40, 'EAST', 'East Branch');
INSERT INTO AR_ACH_Direct (ACH_Direct_Id, Merchant_Id, Merchant_Name, Provider_Name, Login, Secure_Key, Organization_Id, Options, Test_Service,
    Batch_Description, CC_Invoice_Msg, ACH_Invoice_Msg, CC_Payment_Method_Id, Payment_Method_Id) VALUES
    (40, '440101', 'Lansa East', 'FORTE', 'office-api', 'office-key', '440100',
     '{"BaseUrlLive":"http://127.0.0.1:8601/api/v3","BaseUrlTest":"http://127.0.0.1:8601/api/v3"}', 'Y', 'EAST', 'Card payment', 'EFT payment', 2, 3);
UPDATE AR_Branch SET ACH_Direct_MerchantId = '440101' WHERE Branch_Id = 40;
INSERT INTO AR_Bank (Bank_Id, Code, Description, Routing_Number, Account_Code, Customer_Bank) VALUES
    (40, 'EASTBK', 'East Savings Bank', '011000015', '1000', 'Y'), (41, 'OPS', 'Operating account', '021000021', '1000', 'N');
INSERT INTO AR_Customer (Customer_Id, Customer_Number, Customer_Name, Print_Customer_Number, Branch_Id, Print_Cycle_Invoices) VALUES
    (4001, 'C4001', 'Eastgate Storage Pty Ltd', 'C4001', 40, 'Y');
INSERT INTO AR_Customer_Bill (Customer_Bill_Id, Customer_Id, Business_Name, First_Name, Last_Name, Address_1, Address_2, GE1_Description, GE2_Short,
    GE2_Description, GE3_Description, Phone_1, E_Mail) VALUES
    (4001, 4001, 'Eastgate Storage Pty Ltd', 'Eve', 'East', '4 Gate St', 'Unit 2', 'Parramatta', 'NSW', 'New South Wales', '2150', '02 9633 4000', 'eve@example.com');
INSERT INTO AR_Invoice (Invoice_Id, Invoice_Number, Customer_Id, Customer_Bill_Id, Branch_Id, Invoice_Date, Aging_Date, Posting_Date, Amount, Net_Due,
    Memo, AR_Account_Id, Invoice_Description_Id)
    SELECT 4400 + n, 440000 + n, 4001, 4001, 40, '2026-11-01', '2026-12-01', '2026-11-01', 100 * n, 100 * n, 'Storage', 3, 1 FROM generate_series(1, 3) n;
INSERT INTO AR_Credit (Credit_Id, Credit_Number, Customer_Id, Description, Credit_Date, Amount, Used_Amount) VALUES
    (4401, 440101, 4001, 'Storage refund', '2026-11-10', 80, 30), (4402, 440102, 4001, 'Billing correction', '2026-11-20', 25, 0);
INSERT INTO AR_Customer_CC (Customer_CC_Id, Customer_Id, Card_Type, Expiration_Month, Expiration_Year, Account_Name, Payment_Method_Id, Last_Four_Digits,
    ACH_Direct_Token, Merchant_Id) VALUES (4001, 4001, 'VISA', '12', '2030', 'Eve East', 4, '1111', 'mth_office_card', '440101');
INSERT INTO AR_Customer_Bank (Customer_Bank_Id, Customer_Id, Bank_Id, Checking_Or_Savings, Payment_Method_Id, Bank_Account_Name, Last_Four_Digits,
    ACH_Direct_Token) VALUES (4001, 4001, 40, 'C', 3, 'Eve East', '6789', 'mth_office_bank');
INSERT INTO AR_ACH (ACH_Id, Customer_Id, Amount, Description, Credit_Card, Type_UAIM, Hold_Date, Submitted, Submit_Date, Trans_Status, Card_Type,
    Expiration_Month, Expiration_Year, Name_On_Card, Last_Four_Digits, ACH_Direct_Token, Merchant_Id, Payment_Method_Id, Bank_Id, Checking_Or_Savings,
    Bank_Account_Name, Trace_Number, Trans_Reference, Authorization_Code, Category_Id, Misc_Account_Id, UserCode, Inactive, Entered_Date) VALUES
    (4401, 4001, 100, 'Storage November', 'Y', 'I', '2026-12-01', 'N', NULL, 'READY', 'VISA', '12', '2030', 'Eve East', '1111', 'mth_office_card',
     '440101', 4, 1, '', '', '', '', '', 2, 1, 'OFFICE', 'N', '2026-12-01 09:00'),
    (4402, 4001, 200, 'Storage December', 'N', 'I', '2026-12-02', 'Y', '2026-12-02', 'APPROVED', '', '', '', '', '6789', 'mth_office_bank',
     '440101', 3, 40, 'C', 'Eve East', 'trn_office_2', 'trn_office_2', 'A2', 2, 1, 'OFFICE', 'N', '2026-12-02 09:00'),
    (4403, 4001, 300, 'Storage January', 'Y', 'I', '2026-12-03', 'Y', '2026-12-03', 'SETTLED', 'VISA', '12', '2030', 'Eve East', '1111',
     'mth_office_card', '440101', 4, 1, '', '', 'trn_office_3', 'trn_office_3', 'A3', 2, 1, 'OFFICE', 'N', '2026-12-03 09:00'),
    (4404, 4001, 50, 'Deposit in advance', 'N', 'A', '2026-12-04', 'N', NULL, 'READY', '', '', '', '', '6789', 'mth_office_bank', '440101', 3, 40,
     'C', 'Eve East', '', '', '', 1, 5, 'OFFICE', 'N', '2026-12-04 09:00'),
    (4405, 4001, 75, 'Cancelled run', 'Y', 'I', '2026-12-05', 'N', NULL, 'READY', 'VISA', '12', '2030', 'Eve East', '1111', 'mth_office_card', '440101',
     4, 1, '', '', '', '', '', 2, 1, 'OFFICE', 'Y', '2026-12-05 09:00'),
    (4406, 4001, 90, 'Storage February', 'Y', 'I', '2026-12-06', 'N', NULL, 'READY', 'VISA', '12', '2030', 'Eve East', '1111', 'mth_office_card',
     '440101', 4, 1, '', '', '', '', '', 2, 1, 'OFFICE-EDIT', 'N', '2026-12-06 09:00');
INSERT INTO AR_ACH_Invoice (ACH_Invoice_Id, ACH_Id, Invoice_Id, Amount) VALUES (4401, 4401, 4401, 100), (4402, 4402, 4402, 200), (4403, 4403, 4403, 300);
INSERT INTO AR_ACH_Response_Code (Provider, Code, Name, Description) VALUES
    ('ACH', 'A01', 'Approved', 'Transaction approved'), ('ACH', 'U02', 'Account not approved', 'The account is not approved for this transaction'),
    ('ACH', 'R01', 'Insufficient funds', 'The available balance is not sufficient'),
    ('IP', 'S', 'Settled', 'The payment has settled'), ('IP', 'R', 'Rejected', 'The payment was rejected'), ('IP', 'RF', 'Refund settled', 'The refund has settled');
INSERT INTO SEFT_Application_Settings (Setting_Id, Automate_Submit_Trans, Automate_Post_Trans, Automate_Previously_Funded_Post_Trans, LastUpdatedUserCode)
    VALUES (1, 'N', 'N', 'N', 'ADMIN');
