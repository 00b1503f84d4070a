-- Stand-in for SQL Server: demo desktop users of the master database. OFFICE logs in with the password
-- Office#2024 (salt and hash in the same format as the web users'); TEMP's password has expired.
INSERT INTO Users (User_Id, User_Code, User_Name, Inactive) VALUES (1, 'OFFICE', 'Office User', 'N'), (2, 'TEMP', 'Temporary User', 'N');
INSERT INTO User_Password (User_Id, Salt, Hash, Date_Expires)
    SELECT User_Id, salt, encode(sha256(convert_to('Office#2024', 'UTF8') || decode(salt, 'base64')), 'base64'),
        CASE User_Id WHEN 1 THEN LOCALTIMESTAMP(3) + interval '90 day' ELSE LOCALTIMESTAMP(3) - interval '1 day' END
    FROM (SELECT User_Id, replace(encode(decode(md5(random()::text) || md5(random()::text), 'hex'), 'base64'), E'\n', '') AS salt FROM Users) s;
DO $$ BEGIN PERFORM setval(pg_get_serial_sequence('users', 'user_id'), 2); END $$;
