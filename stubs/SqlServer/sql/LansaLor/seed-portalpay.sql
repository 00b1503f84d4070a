-- Stand-in for SQL Server: demo data for the portal's payment pages (payment_methods/_default.aspx, payment.aspx).
-- Customer C3001 on the main branch (so its merchant is the Forte location of seed-payments.sql), with open invoices
-- 310001-310004 (100.00 due on each) and the web user pay@example.com (password Demo#2024, made as in seed.sql).
-- The EFT licence flag (SS_Setup_Modules.Use_EFT_API) stays off.
INSERT INTO AR_Customer (Customer_Id, Customer_Number, Customer_Name, Print_Customer_Number, Branch_Id) VALUES
    (30, 'C3001', 'Pymble Security Pty Ltd', 'C3001', 1);
INSERT INTO AR_Customer_Contact (Customer_Contact_Id, Customer_Id, Contact_Name, First_Name, Last_Name, Phone, E_Mail, Invoice_Contact) VALUES
    (30, 30, 'Pat Pymble', 'Pat', 'Pymble', '0400 555 666', 'pay@example.com', 'Y');
INSERT INTO AR_Customer_Bill (Customer_Bill_Id, Customer_Id, Business_Name, First_Name, Last_Name, Address_1, Address_2, GE1_Description, GE2_Short,
    GE2_Description, GE3_Description, Phone_1, E_Mail, Country_Id) VALUES
    (30, 30, 'Pymble Security Pty Ltd', 'Pat', 'Pymble', '3 Pymble Ave', '', 'Pymble', 'NSW', 'New South Wales', '2073', '02 9555 6666',
     'pay@example.com', 6);
INSERT INTO AR_Customer_Site (Customer_Site_Id, Customer_Id, Customer_Bill_Id, Site_Number, Business_Name, Address_1, GE1_Description, GE2_Short) VALUES
    (30, 30, 30, 'S1', 'Pymble Office', '3 Pymble Ave', 'Pymble', 'NSW');
-- Pat is the bill's contact, so the invoice list (filtered by bill contact) shows the bill's invoices.
INSERT INTO AR_Bill_Contact (Bill_Id, Contact_Id) VALUES (30, 30);
INSERT INTO AR_Invoice (Invoice_Id, Invoice_Number, Customer_Id, Customer_Bill_Id, Customer_Site_Id, Sub_Customer_Site_Id, Invoice_Date, Aging_Date,
    Posting_Date, Amount, Net_Due, Memo, AR_Account_Id)
    SELECT 300 + n, 310000 + n, 30, 30, 30, 30, '2026-11-01', '2026-12-01', '2026-11-01', 100, 100, 'November monitoring', 3 FROM generate_series(1, 4) n;
INSERT INTO AR_Invoice_Item (Invoice_Id, Item_Id, Customer_Site_Id, Description, Quantity, Rate, Amount, Service_Start_Date, Service_End_Date)
    SELECT 300 + n, 1, 30, 'Monitoring', 1, 100, 100, '2026-11-01', '2026-11-30' FROM generate_series(1, 4) n;
INSERT INTO WS_Account (Account_Id, Account_Name, Account_PWD, Customer_Id, Customer_Contact_Id) VALUES (30, 'pay@example.com', '', 30, 30);
INSERT INTO WS_CustomerList (Account_Id, Customer_Id, Customer_Contact_Id) VALUES (30, 30, 30);
INSERT INTO WS_Account_Password (Account_Id, Salt, Hash)
    SELECT 30, salt, encode(sha256(convert_to('Demo#2024', 'UTF8') || decode(salt, 'base64')), 'base64')
    FROM (SELECT replace(encode(decode(md5(random()::text) || md5(random()::text), 'hex'), 'base64'), E'\n', '') AS salt) s;
-- The database version and the merchant's legacy gateway fields that the portal's ACHManager reads.
INSERT INTO SS_Version VALUES ('6.2.0');
UPDATE AR_ACH_Direct SET Transmit_Id = COALESCE(Transmit_Id, ''), Password = COALESCE(Password, ''), AVS_Password = COALESCE(AVS_Password, ''),
    PCI_APILoginId = COALESCE(PCI_APILoginId, ''), PCI_SecureKey = COALESCE(PCI_SecureKey, '');
