-- Stand-in for SQL Server: demo rows of the customer pages (change password, manage customers and web users),
-- kept apart from the other seeds. Customer C1901 has four web users; custswitch@example.com is linked to C1901
-- and C1902; custboat@example.com is C1902's own user. Every login here has the password Demo#2024.
UPDATE AR_Site_Contact SET Contact_Id = Customer_Contact_Id WHERE Contact_Id IS NULL;
INSERT INTO AR_Customer (Customer_Id, Customer_Number, Customer_Name, Print_Customer_Number, Master_Account_Id) VALUES
    (1901, 'C1901', 'Bayview Storage', 'C1901', 1), (1902, 'C1902', 'Bayview Boats', 'C1902', 1);
INSERT INTO AR_Customer_Contact (Customer_Contact_Id, Customer_Id, Contact_Name, First_Name, Last_Name, Phone, E_Mail) VALUES
    (1901, 1901, 'Carla Bay', 'Carla', 'Bay', '0400 190 101', 'custadmin@example.com'),
    (1902, 1901, 'Ben Bay', 'Ben', 'Bay', '0400 190 102', 'custuser@example.com'),
    (1903, 1901, 'Pat Bay', 'Pat', 'Bay', '0400 190 103', 'custpw@example.com'),
    (1904, 1901, 'Sam Bay', 'Sam', 'Bay', '0400 190 104', 'custswitch@example.com'),
    (1905, 1902, 'Sam Bay', 'Sam', 'Bay', '0400 190 104', 'custswitch@example.com'),
    (1906, 1902, 'Kim Boat', 'Kim', 'Boat', '0400 190 206', 'custboat@example.com');
INSERT INTO AR_Customer_Bill (Customer_Bill_Id, Customer_Id, Business_Name, First_Name, Last_Name, Address_1, GE1_Description, GE2_Short,
    GE2_Description, GE3_Description, Phone_1, E_Mail) VALUES
    (1901, 1901, 'Bayview Storage', 'Carla', 'Bay', '9 Bay Rd', 'Manly', 'NSW', 'New South Wales', '2095', '02 9190 1000', 'custadmin@example.com'),
    (1902, 1902, 'Bayview Boats', 'Sam', 'Bay', '11 Bay Rd', 'Manly', 'NSW', 'New South Wales', '2095', '02 9190 2000', 'custswitch@example.com');
INSERT INTO AR_Customer_Site (Customer_Site_Id, Customer_Id, Customer_Bill_Id, Site_Number, Business_Name, Address_1, GE1_Description, GE2_Short) VALUES
    (1901, 1901, 1901, 'S1', 'Bayview Storage', '9 Bay Rd', 'Manly', 'NSW'), (1902, 1902, 1902, 'S1', 'Bayview Boats', '11 Bay Rd', 'Manly', 'NSW');
INSERT INTO AR_Site_Contact (Site_Id, Customer_Contact_Id, Contact_Id) VALUES (1901, 1904, 1904), (1902, 1905, 1905);
INSERT INTO WS_Account (Account_Id, Account_Name, Account_PWD, Customer_Id, Customer_Contact_Id) VALUES
    (1901, 'custadmin@example.com', '', 1901, 1901), (1902, 'custuser@example.com', '', 1901, 1902),
    (1903, 'custpw@example.com', '', 1901, 1903), (1904, 'custswitch@example.com', '', 1901, 1904),
    (1905, 'custboat@example.com', '', 1902, 1906);
INSERT INTO WS_CustomerList (Account_Id, Customer_Id, Customer_Contact_Id) VALUES
    (1901, 1901, 1901), (1902, 1901, 1902), (1903, 1901, 1903), (1904, 1901, 1904), (1904, 1902, 1905), (1905, 1902, 1906);
INSERT INTO WS_Account_Password (Account_Id, Salt, Hash)
    SELECT Account_Id, salt, encode(sha256(convert_to('Demo#2024', 'UTF8') || decode(salt, 'base64')), 'base64')
    FROM (SELECT Account_Id, replace(encode(decode(md5(random()::text) || md5(random()::text) || md5(random()::text) || md5(random()::text), 'hex'), 'base64'), E'\n', '') AS salt
          FROM WS_Account WHERE Account_Id BETWEEN 1901 AND 1905) s;
