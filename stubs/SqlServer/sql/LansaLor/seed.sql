-- Stand-in for SQL Server: demo data for the company database. Web users log in with the password
-- Demo#2024 (salt and hash are made here in the portal's format: base64 SHA-256 of the UTF-8 password
-- followed by the salt bytes). The legacy account still holds a plain password for the start-up migration.
-- The EFT licence flag stays off.
INSERT INTO SS_Setup_Modules VALUES (1, 'N');
INSERT INTO SY_AlternateAddress (AlternateAddress_ID, CompanyName, Address1, Address2, Phone1, InvoicePhone1, Label1, OverViewMessage)
    VALUES (1, 'Lansa Security Services', '12 Harbour St', 'Sydney NSW 2000', '02 9000 1000', '02 9000 1001', 'Accounts', 'Thank you for your business.');
INSERT INTO AR_Branch VALUES (1, 'MAIN', 'Main Branch', 1);
INSERT INTO AR_Collection_Status VALUES (1, 'NORMAL', 'Normal');
INSERT INTO SS_Customer_Status VALUES (1, 'A', 'Active');
INSERT INTO AR_Term VALUES (1, 'NET30', 'Net 30 days', 30, 1);
INSERT INTO AR_Setup_Defaults VALUES (1, 1, 1, 1);
INSERT INTO AR_Setup_Processing VALUES (1);
INSERT INTO AR_Master_Account VALUES (1, '', '', 1, 'N'), (2, 'HARBOUR', 'Harbour Group', 3, 'Y');
INSERT INTO AR_Customer (Customer_Id, Customer_Number, Customer_Name, Print_Customer_Number, Master_Account_Id) VALUES
    (1, '0', 'No customer', '0', 1), (2, 'C1001', 'Acme Alarms Pty Ltd', 'C1001', 1),
    (3, 'C1002', 'Harbour Group', 'C1002', 2), (4, 'C1003', 'Harbour Cafe', 'C1003', 2);
INSERT INTO AR_Customer_Contact (Customer_Contact_Id, Customer_Id, Contact_Name, First_Name, Last_Name, Phone, E_Mail, Invoice_Contact) VALUES
    (1, 1, '', '', '', '', '', 'N'), (2, 2, 'Jane Citizen', 'Jane', 'Citizen', '0400 111 222', 'demo@example.com', 'Y'),
    (3, 3, 'Mark Harbour', 'Mark', 'Harbour', '0400 333 444', 'master@example.com', 'Y'),
    (4, 2, 'Old Login', 'Old', 'Login', '', '', 'N');
INSERT INTO AR_Customer_Bill (Customer_Bill_Id, Customer_Id, Business_Name, First_Name, Last_Name, Address_1, GE1_Description, GE2_Short,
    GE2_Description, GE3_Description, Phone_1, E_Mail) VALUES
    (1, 1, '', '', '', '', '', '', '', '', '', ''),
    (2, 2, 'Acme Alarms Pty Ltd', 'Jane', 'Citizen', '1 Test Rd', 'Newtown', 'NSW', 'New South Wales', '2042', '02 9111 2222', 'demo@example.com'),
    (3, 3, 'Harbour Group', 'Mark', 'Harbour', '5 Quay Ln', 'Sydney', 'NSW', 'New South Wales', '2000', '02 9333 4444', 'master@example.com'),
    (4, 4, 'Harbour Cafe', 'Mark', 'Harbour', '7 Quay Ln', 'Sydney', 'NSW', 'New South Wales', '2000', '02 9333 5555', 'master@example.com');
INSERT INTO AR_Customer_Site (Customer_Site_Id, Customer_Id, Customer_Bill_Id, Site_Number, Business_Name, Address_1, GE1_Description, GE2_Short) VALUES
    (1, 1, 1, '', '', '', '', ''), (2, 2, 2, 'S1', 'Acme Warehouse', '1 Test Rd', 'Newtown', 'NSW'),
    (3, 4, 4, 'S1', 'Harbour Cafe', '7 Quay Ln', 'Sydney', 'NSW');
INSERT INTO AR_Site_Contact (Site_Id, Customer_Contact_Id) VALUES (2, 2), (3, 3);
INSERT INTO SY_System VALUES (1, '', ''), (2, 'BURG', 'Burglar alarm');
INSERT INTO AR_Customer_System VALUES (1, 1, 1, '', ''), (2, 2, 2, '1001-01', 'Front office'), (3, 3, 2, '1003-01', 'Kitchen');
INSERT INTO AR_Item VALUES (1, 'MON', 'Monitoring'), (2, 'SVC', 'Service call');
INSERT INTO AR_Invoice_Description VALUES (1, 'Invoice');
INSERT INTO OE_Job VALUES (1, '');
INSERT INTO AR_Invoice (Invoice_Id, Invoice_Number, Customer_Id, Customer_Bill_Id, Invoice_Date, Aging_Date, Amount, Payment, Net_Due,
    Tax_Amount, PO_Number, Memo, Contact) VALUES
    (1, '100001', 2, 2, '2026-10-01', '2026-10-31', 110, 110, 0, 10, 'PO-1', 'October monitoring', 'Jane Citizen'),
    (2, '100002', 2, 2, '2026-11-01', '2026-12-01', 242, 0, 242, 22, 'PO-2', 'November monitoring', 'Jane Citizen'),
    (3, '100003', 4, 4, '2026-11-01', '2026-12-01', 55, 0, 55, 5, '', 'November monitoring', 'Mark Harbour');
INSERT INTO AR_Invoice_Item (Invoice_Id, Item_Id, Customer_Site_Id, Customer_System_Id, Description, Quantity, Rate, Amount,
    Service_Start_Date, Service_End_Date) VALUES
    (1, 1, 2, 2, 'Monitoring', 1, 100, 100, '2026-10-01', '2026-10-31'),
    (2, 1, 2, 2, 'Monitoring', 1, 100, 100, '2026-11-01', '2026-11-30'),
    (2, 2, 2, 2, 'Service call', 1, 120, 120, '2026-11-12', '2026-11-12'),
    (3, 1, 3, 3, 'Monitoring', 1, 50, 50, '2026-11-01', '2026-11-30');
INSERT INTO WS_Account (Account_Id, Account_Name, Account_PWD, Customer_Id, Customer_Contact_Id) VALUES
    (1, 'demo@example.com', '', 2, 2), (2, 'master@example.com', '', 3, 3), (3, 'oldlogin', 'Legacy#2024', 2, 4);
INSERT INTO WS_CustomerList (Account_Id, Customer_Id, Customer_Contact_Id) VALUES (1, 2, 2), (2, 3, 3), (2, 4, 3);
INSERT INTO WS_Account_Password (Account_Id, Salt, Hash)
    SELECT Account_Id, salt, encode(sha256(convert_to('Demo#2024', 'UTF8') || decode(salt, 'base64')), 'base64')
    FROM (SELECT Account_Id, replace(encode(decode(md5(random()::text) || md5(random()::text) || md5(random()::text) || md5(random()::text), 'hex'), 'base64'), E'\n', '') AS salt
          FROM WS_Account WHERE Account_Id IN (1, 2)) s;
INSERT INTO SV_Problem VALUES (1, '', ''), (2, 'FALSE', 'False alarm');
INSERT INTO SV_Resolution VALUES (1, '', ''), (2, 'FIXED', 'Repaired');
INSERT INTO SS_Priority VALUES (1, 'N', 'Normal'), (2, 'H', 'High');
INSERT INTO SV_Service_Ticket (Ticket_Number, Ticket_Status, Customer_Id, Customer_Site_Id, Customer_System_Id, Problem_Id, Priority_Id,
    Resolution_Id, Creation_Date, Scheduled_For, ClosedDate, Requested_By, Requested_By_Phone, CustomerComments) VALUES
    (5001, 'OP', 2, 2, 2, 2, 2, 1, '2026-11-20 09:30', '2026-11-22 10:00', NULL, 'Jane Citizen', '0400 111 222', 'Siren sounds at night'),
    (5002, 'CL', 2, 2, 2, 2, 1, 2, '2026-10-02 14:00', '2026-10-03 09:00', '2026-10-03 11:00', 'Jane Citizen', '0400 111 222', 'Keypad fault');
