-- Stand-in for SQL Server: demo data for the background EFT processes (tests/BackgroundProcessTests.cs and
-- examples/EftProcesses). Branch AUTO's merchant is a second Forte location (400201 of organization 400200, account
-- updater on) and branch AUTOIP's an IntegraPay business, both on their stand-ins; customers C4601-C4605 of these
-- branches, with open invoices (100.00 due on each).
-- Payment methods 2 and 3 are seed-payments.sql's CC and EFT. Ids are in a range of their own.
INSERT INTO AR_Branch (Branch_Id, Branch_Code, Description, ACH_Direct_MerchantId) VALUES
    (46, 'AUTO', 'Auto Branch', '400201'), (47, 'AUTOIP', 'Auto IntegraPay Branch', 'IP4600');
INSERT INTO AR_ACH_Direct (ACH_Direct_Id, Merchant_Id, Merchant_Name, Provider_Name, Login, Secure_Key, Organization_Id, Options, Test_Service,
    Card_Update_Service, Batch_Description, CC_Invoice_Msg, ACH_Invoice_Msg, CC_Payment_Method_Id, Payment_Method_Id) VALUES
    (46, '400201', 'Lansa Auto Services', 'FORTE', 'auto-api', 'auto-key', '400200',
     '{"BaseUrlLive":"http://127.0.0.1:8601/api/v3","BaseUrlTest":"http://127.0.0.1:8601/api/v3","CheckoutUrlLive":"http://127.0.0.1:8601/checkout/v2/js","CheckoutUrlTest":"http://127.0.0.1:8601/checkout/v2/js"}',
     'Y', 'Y', 'AUTO', 'Card payment', 'EFT payment', 2, 3),
    (47, 'IP4600', 'Lansa Auto IntegraPay', 'INTEGRAPAY', 'auto-ip', 'auto-ip-key', '', NULL, 'Y', 'N', 'AUTOIP', 'Card payment', 'EFT payment', 2, 3);
INSERT INTO AR_Customer (Customer_Id, Customer_Number, Customer_Name, Print_Customer_Number, Branch_Id)
    SELECT 4600 + n, 'C460' || n, 'Auto Customer ' || n || ' Pty Ltd', 'C460' || n, CASE WHEN n = 3 THEN 47 ELSE 46 END FROM generate_series(1, 5) n;
INSERT INTO AR_Customer_Bill (Customer_Bill_Id, Customer_Id, Business_Name, First_Name, Last_Name, Address_1, Address_2, GE1_Description, GE2_Short,
    GE2_Description, GE3_Description, Phone_1, E_Mail)
    SELECT 4600 + n, 4600 + n, 'Auto Customer ' || n || ' Pty Ltd', 'Alex', 'Auto' || n, n || ' Auto Rd', '', 'Ryde', 'NSW', 'New South Wales', '2112',
        '02 9555 460' || n, 'auto' || n || '@example.com' FROM generate_series(1, 5) n;
INSERT INTO AR_Customer_Site (Customer_Site_Id, Customer_Id, Customer_Bill_Id, Site_Number, Business_Name, Address_1, GE1_Description, GE2_Short)
    SELECT 4600 + n, 4600 + n, 4600 + n, 'S1', 'Auto Site ' || n, n || ' Auto Rd', 'Ryde', 'NSW' FROM generate_series(1, 5) n;
INSERT INTO AR_Invoice (Invoice_Id, Invoice_Number, Customer_Id, Customer_Bill_Id, Branch_Id, Invoice_Date, Aging_Date, Posting_Date, Amount, Net_Due,
    Memo, AR_Account_Id)
    SELECT 4600 + n, 460000 + n, CASE WHEN n = 1 THEN 4601 ELSE 4602 END, CASE WHEN n = 1 THEN 4601 ELSE 4602 END, 46, '2026-11-01', '2026-12-01',
        '2026-11-01', 100, 100, 'November monitoring', 3 FROM generate_series(1, 3) n;
