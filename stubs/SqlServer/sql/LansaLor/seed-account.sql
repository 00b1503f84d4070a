-- Stand-in for SQL Server: demo data for registering a login, resetting a password and linking customers.
-- C5001 has a registration code and no login yet (NewUser.aspx). reset@example.com (C5002) forgets its
-- password. linker@example.com (C5003) links C5004, whose bill-to carries its e-mail, so the code can be mailed.
-- Logins use the password Demo#2024 (hashed as in seed.sql).
UPDATE AR_Site_Contact SET Contact_Id = Customer_Contact_Id WHERE Contact_Id IS NULL;
INSERT INTO AR_Customer (Customer_Number, Customer_Name, Print_Customer_Number, Registration_Code) VALUES
    ('C5001', 'Newreg Security', 'C5001', 'REG5001'), ('C5002', 'Reset Pty Ltd', 'C5002', 'REG5002'),
    ('C5003', 'Linker Holdings', 'C5003', 'REG5003'), ('C5004', 'Linker Storage', 'C5004', 'REG5004');
INSERT INTO AR_Customer_Bill (Customer_Id, Business_Name, Address_1, GE1_Description, GE2_Short, GE2_Description, GE3_Description, Phone_1, E_Mail)
    SELECT Customer_Id, Customer_Name, '9 Test Rd', 'Newtown', 'NSW', 'New South Wales', '2042', '02 9555 0000',
        CASE Customer_Number WHEN 'C5004' THEN 'linker@example.com' ELSE '' END
    FROM AR_Customer WHERE Customer_Number IN ('C5001', 'C5002', 'C5003', 'C5004');
INSERT INTO AR_Customer_Site (Customer_Id, Customer_Bill_Id, Site_Number, Business_Name, Address_1, GE1_Description, GE2_Short)
    SELECT Customer_Id, Customer_Bill_Id, 'S1', Business_Name, Address_1, GE1_Description, GE2_Short
    FROM AR_Customer_Bill WHERE Customer_Id IN (SELECT Customer_Id FROM AR_Customer WHERE Customer_Number IN ('C5001', 'C5002', 'C5003', 'C5004'));
INSERT INTO AR_Customer_Contact (Customer_Id, Contact_Name, First_Name, Last_Name, Phone, E_Mail)
    SELECT c.Customer_Id, l.first || ' ' || l.last, l.first, l.last, '0400 555 000', l.email
    FROM (VALUES ('C5002', 'Rita', 'Reset', 'reset@example.com'), ('C5003', 'Lionel', 'Linker', 'linker@example.com')) l(num, first, last, email)
    JOIN AR_Customer c ON c.Customer_Number = l.num;
INSERT INTO AR_Site_Contact (Site_Id, Contact_Id)
    SELECT s.Customer_Site_Id, cc.Customer_Contact_Id FROM AR_Customer_Contact cc JOIN AR_Customer_Site s ON s.Customer_Id = cc.Customer_Id
    WHERE cc.E_Mail IN ('reset@example.com', 'linker@example.com');
INSERT INTO AR_Bill_Contact (Bill_Id, Contact_Id)
    SELECT b.Customer_Bill_Id, cc.Customer_Contact_Id FROM AR_Customer_Contact cc JOIN AR_Customer_Bill b ON b.Customer_Id = cc.Customer_Id
    WHERE cc.E_Mail IN ('reset@example.com', 'linker@example.com');
INSERT INTO WS_Account (Account_Name, Customer_Id, Customer_Contact_Id)
    SELECT E_Mail, Customer_Id, Customer_Contact_Id FROM AR_Customer_Contact WHERE E_Mail IN ('reset@example.com', 'linker@example.com');
INSERT INTO WS_CustomerList (Account_Id, Customer_Id, Customer_Contact_Id)
    SELECT Account_Id, Customer_Id, Customer_Contact_Id FROM WS_Account WHERE Account_Name IN ('reset@example.com', 'linker@example.com');
INSERT INTO WS_Account_Password (Account_Id, Salt, Hash)
    SELECT Account_Id, salt, encode(sha256(convert_to('Demo#2024', 'UTF8') || decode(salt, 'base64')), 'base64')
    FROM (SELECT Account_Id, replace(encode(decode(md5(random()::text) || md5(random()::text) || md5(random()::text) || md5(random()::text), 'hex'), 'base64'), E'\n', '') AS salt
          FROM WS_Account WHERE Account_Name IN ('reset@example.com', 'linker@example.com')) s;
