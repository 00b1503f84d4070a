-- Stand-in for SQL Server: demo data for service tickets. Tickets 5001 (open) and 5002 (closed) of seed.sql
-- belong to C1001 (demo@example.com); 5003 (open) belongs to C1003, under the Harbour Group master account.
UPDATE AR_Site_Contact SET Contact_Id = Customer_Contact_Id WHERE Contact_Id IS NULL;
UPDATE AR_Customer_Site SET Address_2 = '', GE3_Description = '2042', Zip_Code_Plus4 = '' WHERE Customer_Site_Id = 2;
UPDATE AR_Customer_Site SET Address_2 = '', GE3_Description = '2000', Zip_Code_Plus4 = '' WHERE Customer_Site_Id = 3;
INSERT INTO SY_Employee VALUES (1, '', ''), (2, 'Tom', 'Technician');
INSERT INTO SV_Service_Tech VALUES (1, 1), (2, 2);
INSERT INTO SV_Service_Company VALUES (1, '', '', '', 1), (2, 'ACMESVC', 'Acme Service Desk', 'service-desk@localhost', 1);
INSERT INTO SV_Service_Level VALUES (1, '', '', 0), (2, 'STD', 'Standard service', 85);
INSERT INTO SV_Warranty VALUES (1, '', '', 0), (2, 'W24', '24 month warranty', 24);
INSERT INTO SY_Panel_Type VALUES (1, '', ''), (2, 'DSC', 'DSC PowerSeries');
INSERT INTO AR_Category (Category_Id, Category_Code, Description) SELECT MAX(Category_Id) + 1, 'SVC', 'Service' FROM AR_Category;
INSERT INTO SV_Setup SELECT 1, Category_Id FROM AR_Category WHERE Category_Code = 'SVC';
UPDATE AR_Customer_System sy SET Customer_Id = s.Customer_Id FROM AR_Customer_Site s WHERE s.Customer_Site_Id = sy.Customer_Site_Id;
UPDATE AR_Customer_System SET Service_Company_Id = 2, Service_Level_Id = 2, Warranty_Id = 2, Panel_Type_Id = 2,
    Warranty_Date = '2027-06-30', Next_Inspection_Date = '2027-01-15' WHERE Customer_System_Id IN (2, 3);
INSERT INTO SV_Problem (Problem_Id, Problem_Code, Description) VALUES (3, 'KEYPAD', 'Keypad fault');
INSERT INTO SV_Service_Ticket (Ticket_Number, Ticket_Status, Customer_Id, Customer_Site_Id, Customer_System_Id, Problem_Id, Priority_Id,
    Resolution_Id, Creation_Date, Scheduled_For, Requested_By, Requested_By_Phone, CustomerComments) VALUES
    (5003, 'OP', 4, 3, 3, 2, 1, 1, '2026-11-25 08:15', '1899-12-30', 'Mark Harbour', '0400333444', 'Back door sensor');
UPDATE SV_Service_Ticket SET Service_Company_Id = 2, Requested_By_Phone = replace(Requested_By_Phone, ' ', '');
UPDATE SV_Service_Ticket SET Last_Service_Tech_Id = 2, FieldComments = 'Replaced keypad' WHERE Ticket_Number = 5002;
INSERT INTO SV_Service_Ticket_Dispatch (Service_Ticket_Id, Service_Tech_Id, Schedule_Time, Dispatch_Time)
    SELECT Service_Ticket_Id, 2, '2026-10-03 09:00', '2026-10-03 08:40' FROM SV_Service_Ticket WHERE Ticket_Number = 5002;
INSERT INTO SV_Service_Ticket_Notes (Service_Ticket_Id, Notes, Access_Level, UserCode, Entered_Date, Edit_UserCode, Edit_Date)
    SELECT Service_Ticket_Id, n.Notes, n.Lvl, n.UserCode, n.At::timestamp, n.UserCode, n.At::timestamp
    FROM SV_Service_Ticket st JOIN (VALUES
        (5001, 'Technician booked for Sunday morning.', 1, 'Dispatch', '2026-11-20 11:00'),
        (5001, 'Internal: check the siren wiring first.', 3, 'Dispatch', '2026-11-20 11:05'),
        (5002, 'Keypad replaced, system tested.', 1, 'TTechnician', '2026-10-03 11:00'))
        AS n (Ticket, Notes, Lvl, UserCode, At) ON n.Ticket = st.Ticket_Number;
INSERT INTO IN_Product_Line VALUES (1, '', ''), (2, 'KP', 'Keypads');
INSERT INTO IN_Unit_Of_Measure VALUES (1, '', ''), (2, 'EA', 'Each');
INSERT INTO IN_Part VALUES (1, '', '', 1, 1), (2, 'PK5500', 'LCD keypad', 2, 2);
INSERT INTO SV_Service_Ticket_Parts (Service_Ticket_Id, Part_Id, Quantity, Location, Service_Tech_Id)
    SELECT Service_Ticket_Id, 2, 1, 'Front door', 2 FROM SV_Service_Ticket WHERE Ticket_Number = 5002;
INSERT INTO SV_Ticket_Userdef_Table3 VALUES (1, '', ''), (2, 'WARR', 'Warranty work'), (3, 'QUOTE', 'Quote before work');
INSERT INTO SV_Ticket_Userdef (Service_Ticket_Id, Text1, Text2, Text3, Text4, Text5, Date1, Date2)
    SELECT Service_Ticket_Id, '', '', '', '', '', '1899-12-30', '1899-12-30' FROM SV_Service_Ticket;
