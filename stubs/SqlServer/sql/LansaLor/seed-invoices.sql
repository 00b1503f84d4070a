-- Stand-in for SQL Server: demo data for the invoice pages, the master account HARBOUR's customer overview and
-- its aging report. Rows of shared tables are found by their codes, not by fixed ids.
-- Bill contacts: the invoices a signed-in contact sees (demo@example.com on C1001, master@example.com on C1002 and C1003).
INSERT INTO AR_Bill_Contact (Bill_Id, Contact_Id)
    SELECT b, c FROM (VALUES (2, 2), (3, 3), (4, 3)) v(b, c)
    WHERE NOT EXISTS (SELECT 1 FROM AR_Bill_Contact x WHERE x.Bill_Id = v.b AND x.Contact_Id = v.c);
-- The master account's own customer C1002 gets an office site and system; every system knows its customer.
INSERT INTO AR_Customer_Site (Customer_Id, Customer_Bill_Id, Site_Number, Business_Name, Address_1, GE1_Description, GE2_Short, GE3_Description)
    VALUES (3, 3, 'S1', 'Harbour Group Office', '5 Quay Ln', 'Sydney', 'NSW', '2000');
INSERT INTO AR_Customer_System (Customer_Site_Id, System_Id, Alarm_Account, Panel_Location)
    SELECT Customer_Site_Id, 2, '1002-01', 'Reception' FROM AR_Customer_Site WHERE Customer_Id = 3 AND Site_Number = 'S1';
UPDATE AR_Customer_Site SET GE3_Description = '2042' WHERE Customer_Id = 2;
UPDATE AR_Customer_Site SET GE3_Description = '2000' WHERE Customer_Id = 4;
UPDATE AR_Customer_System s SET Customer_Id = st.Customer_Id FROM AR_Customer_Site st
    WHERE st.Customer_Site_Id = s.Customer_Site_Id AND s.Customer_Id IS NULL;
UPDATE AR_Customer SET Customer_Type_Id = 2 WHERE Customer_Id IN (2, 3, 4);
UPDATE AR_Invoice_Description SET Inv_Desc_Code = 'INV' WHERE Inv_Desc_ID = 1;

-- Invoices: 100004 is the master account's consolidated bill (C1002, billed for its sub-accounts' sites) and 100006
-- last month's, paid; 100005 (C1003) is part paid by check with an EFT still pending.
INSERT INTO AR_Invoice (Invoice_Number, Customer_Id, Customer_Bill_Id, Invoice_Date, Aging_Date, Amount, Payment, Net_Due, Tax_Amount,
    PO_Number, Memo, Contact) VALUES
    ('100004', 3, 3, '2026-12-01', '2026-12-31', 143, 0, 143, 13, 'HG-12', 'December monitoring, all sites', 'Mark Harbour'),
    ('100005', 4, 4, '2026-12-01', '2026-12-31', 55, 20, 35, 5, '', 'December monitoring', 'Mark Harbour'),
    ('100006', 3, 3, '2026-11-01', '2026-12-01', 66, 66, 0, 6, 'HG-11', 'November monitoring', 'Mark Harbour');
INSERT INTO AR_Invoice_Item (Invoice_Id, Item_Id, Customer_Site_Id, Customer_System_Id, Description, Quantity, Rate, Amount,
    Service_Start_Date, Service_End_Date)
    SELECT i.Invoice_Id, v.item, s.Customer_Site_Id, s.Customer_System_Id, v.descr, 1, v.rate, v.amount, v.start::timestamp, v.finish::timestamp
    FROM (VALUES ('100004', '1002-01', 1, 'Monitoring', 60, 60, '2026-12-01', '2026-12-31'),
                 ('100004', '1003-01', 1, 'Monitoring', 50, 50, '2026-12-01', '2026-12-31'),
                 ('100004', '1003-01', 2, 'Service call', 20, 20, '2026-12-10', '2026-12-10'),
                 ('100005', '1003-01', 1, 'Monitoring', 50, 50, '2026-12-01', '2026-12-31'),
                 ('100006', '1002-01', 1, 'Monitoring', 60, 60, '2026-11-01', '2026-11-30')) v(inv, alarm, item, descr, rate, amount, start, finish)
    INNER JOIN AR_Invoice i ON i.Invoice_Number = CAST(v.inv AS integer)
    INNER JOIN AR_Customer_System s ON s.Alarm_Account = v.alarm;
UPDATE AR_Invoice i SET Customer_Site_Id = s.Customer_Site_Id, Sub_Customer_Site_Id = s.Customer_Site_Id, Alarm_Account = s.Alarm_Account
    FROM AR_Customer_System s
    WHERE s.Customer_Id = i.Customer_Id AND i.Customer_Site_Id = 1 AND i.Invoice_Number IN (100001, 100002, 100003, 100004, 100005, 100006);
UPDATE AR_Invoice SET Payment_Date = '2026-10-20' WHERE Invoice_Number = 100001;
UPDATE AR_Invoice SET Payment_Date = '2026-11-20' WHERE Invoice_Number = 100006;

-- Payments applied to invoices: 100001 and 100006 paid in full by check, 100005 part paid by check with an EFT
-- pending. Ids from 1001 up: seed-payments.sql, loaded after this file, seeds the low ids of these tables.
INSERT INTO AR_Payment_Method (Payment_Method_Id, Payment_Method_Code, Description, Web_Enabled) VALUES (1001, 'Check', 'Check', 'N');
INSERT INTO AR_Deposit_Check (Deposit_Check_Id, Customer_Id, Transaction_Date, Amount, Check_Number, Payment_Method_Id)
    SELECT 1000 + n, i.Customer_Id, v.paid::timestamp, v.amount, v.checkno, 1001
    FROM (VALUES (1, 100001, '2026-10-20', 110, '1234'), (2, 100005, '2026-12-05', 20, '2001'), (3, 100006, '2026-11-20', 66, '1999')) v(n, inv, paid, amount, checkno)
    INNER JOIN AR_Invoice i ON i.Invoice_Number = v.inv;
INSERT INTO AR_Deposit_Check_Detail (Deposit_Check_Detail_Id, Deposit_Check_Id, Invoice_Id, Amount)
    SELECT dc.Deposit_Check_Id, dc.Deposit_Check_Id, i.Invoice_Id, dc.Amount FROM AR_Deposit_Check dc
    INNER JOIN AR_Invoice i ON i.Customer_Id = dc.Customer_Id
        AND i.Invoice_Number = CASE dc.Check_Number WHEN '1234' THEN 100001 WHEN '1999' THEN 100006 ELSE 100005 END
    WHERE dc.Deposit_Check_Id > 1000;
INSERT INTO AR_ACH (ACH_Id, Customer_Id, Amount, Submitted, Submit_Date, Response_Type) VALUES (1001, 4, 15, 'Y', '2026-12-06', 'A');
INSERT INTO AR_ACH_Invoice (ACH_Invoice_Id, ACH_Id, Invoice_Id, Amount) SELECT 1001, 1001, Invoice_Id, 15 FROM AR_Invoice WHERE Invoice_Number = 100005;

-- billing@harbour.example: a second login of the master account (C1002 only) for the invoice and overview tests.
INSERT INTO WS_Account (Account_Name, Customer_Id, Customer_Contact_Id) VALUES ('billing@harbour.example', 3, 3);
INSERT INTO WS_CustomerList (Account_Id, Customer_Id, Customer_Contact_Id)
    SELECT Account_Id, 3, 3 FROM WS_Account WHERE Account_Name = 'billing@harbour.example';
INSERT INTO WS_Account_Password (Account_Id, Salt, Hash)
    SELECT Account_Id, salt, encode(sha256(convert_to('Demo#2024', 'UTF8') || decode(salt, 'base64')), 'base64')
    FROM (SELECT Account_Id, replace(encode(decode(md5(random()::text) || md5(random()::text) || md5(random()::text) || md5(random()::text), 'hex'), 'base64'), E'\n', '') AS salt
          FROM WS_Account WHERE Account_Name = 'billing@harbour.example') s;
-- Status 3 is the cancelled one (customers/_default leaves its sub-accounts out).
INSERT INTO SS_Customer_Status VALUES (2, 'AR', 'Active Recurring'), (3, 'CANC', 'Cancelled') ON CONFLICT DO NOTHING;
UPDATE AR_Customer SET Customer_Status_Id = (SELECT MIN(Customer_Status_Id) FROM SS_Customer_Status WHERE Customer_Status_Code = 'AR')
    WHERE Customer_Id IN (3, 4);

-- The master account's overview: customer types, salesperson, recurring charges, notes, tickets and aging.
INSERT INTO AR_Type_Of_Customer (Type_Id, Type_Code, Description) VALUES (1, '', ''), (2, 'COM', 'Commercial') ON CONFLICT DO NOTHING;
-- The salesperson "none" row the account details join to. SY_Employee is the service tickets' table (schema-tickets.sql,
-- seed-tickets.sql); only where that area is absent is it made here.
DO $$ BEGIN
    IF to_regclass('sy_employee') IS NULL THEN
        CREATE TABLE SY_Employee (Employee_Id integer GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY, First_Name varchar(50), Last_Name varchar(50));
        INSERT INTO SY_Employee VALUES (1, '', '');
    END IF;
END $$;
INSERT INTO AR_Customer_Recurring (Customer_Id, Customer_Site_Id, Item_Id, Description, Monthly_Amount, Cycle_Start_Date, Cycle_End_Date)
    SELECT s.Customer_Id, s.Customer_Site_Id, 1, 'Monitoring', v.amount, '2026-01-01', '1899-12-30'
    FROM (VALUES ('1002-01', 60), ('1003-01', 50)) v(alarm, amount) INNER JOIN AR_Customer_System s ON s.Alarm_Account = v.alarm;
INSERT INTO AR_Customer_Notes (Customer_Id, Notes, UserCode, Entered_Date, Edit_UserCode, Edit_Date)
    VALUES (4, 'Alarm code changed at the owner''s request.', 'Office', '2026-11-15 10:00', 'Office', '2026-11-15 10:00');
INSERT INTO SV_Service_Ticket (Ticket_Number, Ticket_Status, Customer_Id, Customer_Site_Id, Customer_System_Id, Problem_Id, Priority_Id,
    Resolution_Id, Creation_Date, Scheduled_For, ClosedDate, Requested_By, Requested_By_Phone, CustomerComments)
    SELECT v.num, v.status, 4, s.Customer_Site_Id, s.Customer_System_Id, 2, 1, v.resolution, v.created::timestamp, v.scheduled::timestamp,
        v.closed::timestamp, 'Mark Harbour', '0400 333 444', v.comments
    FROM (VALUES (5101, 'OP', 1, '2026-12-08 08:15', '2026-12-09 09:00', NULL, 'Back door sensor trips at night'),
                 (5102, 'CL', 2, '2026-11-03 13:40', '2026-11-04 10:00', '2026-11-04 12:30', 'Keypad beeps')) v(num, status, resolution, created, scheduled, closed, comments)
    INNER JOIN AR_Customer_System s ON s.Alarm_Account = '1003-01';
INSERT INTO AR_Setup_Aging VALUES (1, '1-30', '31-60', '61-90', '91-120', 'Over 120') ON CONFLICT DO NOTHING;
INSERT INTO AR_Customer_Aging (Customer_Aging_Id, Customer_Id, Bal_Current, Bucket_1, Bucket_2, Bal_Unap_Credit, Bal_Advance_Dep, Date_Last_Aged) VALUES
    (1, 1, 0, 0, 0, 0, 0, NULL), (2, 2, 242, 0, 0, 0, 0, '2026-12-10'), (3, 3, 143, 0, 0, 0, 0, '2026-12-10'),
    (4, 4, 35, 55, 0, 0, 10, '2026-12-10') ON CONFLICT DO NOTHING;
