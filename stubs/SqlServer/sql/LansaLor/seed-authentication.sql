-- Stand-in for SQL Server: demo data for Authentication's web-account admin and DB-backed principal. A web user of
-- Harbour Cafe whose contact has no name and whose Inactive flag is NULL; it last logged in on 1 Dec. Password Cafe#2024.
INSERT INTO AR_Customer_Contact (Customer_Id, Contact_Name, First_Name, Last_Name, Phone, E_Mail) VALUES (4, NULL, 'Cafe', 'Staff', '', 'cafe@example.com');
INSERT INTO WS_Account (Account_Name, Account_PWD, Customer_Id, Customer_Contact_Id, Inactive, Last_Login)
    SELECT 'cafe@example.com', '', 4, Customer_Contact_Id, NULL, '2026-12-01 09:15' FROM AR_Customer_Contact WHERE E_Mail = 'cafe@example.com';
INSERT INTO WS_Account_Password (Account_Id, Salt, Hash)
    SELECT Account_Id, salt, encode(sha256(convert_to('Cafe#2024', 'UTF8') || decode(salt, 'base64')), 'base64')
    FROM WS_Account, (SELECT replace(encode(decode(md5(random()::text) || md5(random()::text), 'hex'), 'base64'), E'\n', '') AS salt) s
    WHERE Account_Name = 'cafe@example.com';
