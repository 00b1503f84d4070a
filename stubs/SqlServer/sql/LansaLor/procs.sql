-- Stand-in for SQL Server: the company database's stored procedures that the portal calls, in T-SQL,
-- run by the stand-in's interpreter. Each is written from what its callers pass and read back.

-- The account's active salt and hash, newest first (Authentication AuthenticationDataService).
CREATE PROCEDURE WS_Account_Password_Lookup @account_name nvarchar(256)
AS
    SELECT a.Account_Id, p.Password_Id, p.Salt, p.Hash
    FROM WS_Account a INNER JOIN WS_Account_Password p ON p.Account_Id = a.Account_Id
    WHERE a.Account_Name = @account_name AND p.Is_Active = 'Y'
    ORDER BY p.Password_Id DESC
GO

-- Checks the hash again and fills the web user. Return value 0 accepts the login; otherwise it is the
-- Validate_Code: 6 wrong password, 7 inactive account, 8 customer not linked to the account.
-- A customer number passed in picks one of the account's linked customers.
CREATE PROCEDURE WS_Account_Password_Verify @Account_Name nvarchar(256), @Salt nvarchar(128), @Hash nvarchar(128),
    @Customer_Number varchar(15) OUTPUT, @Validate_Code int OUTPUT, @Account_id int OUTPUT, @Customer_id int OUTPUT,
    @customer_contact_id int OUTPUT, @Last_name varchar(50) OUTPUT, @First_name varchar(50) OUTPUT, @Phone varchar(12) OUTPUT,
    @E_Mail varchar(50) OUTPUT, @Full_name varchar(255) OUTPUT, @Is_Master_Account int OUTPUT, @Master_Account_Id int OUTPUT,
    @Master_Account_Code varchar(25) OUTPUT, @Master_Account_Desc varchar(50) OUTPUT, @Invoice_Contact varchar(1) OUTPUT,
    @Customer_Name varchar(60) OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Inactive varchar(1)
    SELECT TOP 1 @Account_id = a.Account_Id, @Customer_id = a.Customer_Id, @customer_contact_id = a.Customer_Contact_Id, @Inactive = a.Inactive
    FROM WS_Account a INNER JOIN WS_Account_Password p ON p.Account_Id = a.Account_Id
    WHERE a.Account_Name = @Account_Name AND p.Salt = @Salt AND p.Hash = @Hash AND p.Is_Active = 'Y'
    IF @Account_id IS NULL
    BEGIN
        SET @Validate_Code = 6
        RETURN 6
    END
    IF @Inactive = 'Y'
    BEGIN
        SET @Validate_Code = 7
        RETURN 7
    END
    IF ISNULL(@Customer_Number, '') <> ''
    BEGIN
        SET @Customer_id = NULL
        SELECT @Customer_id = cl.Customer_Id, @customer_contact_id = cl.Customer_Contact_Id
        FROM WS_CustomerList cl INNER JOIN AR_Customer c ON c.Customer_Id = cl.Customer_Id
        WHERE cl.Account_Id = @Account_id AND c.Customer_Number = @Customer_Number
        IF @Customer_id IS NULL
        BEGIN
            SET @Validate_Code = 8
            RETURN 8
        END
    END
    SELECT @Customer_Number = c.Customer_Number, @Customer_Name = c.Customer_Name, @Master_Account_Id = c.Master_Account_Id,
        @Master_Account_Code = ma.Master_Account_Code, @Master_Account_Desc = ma.Description,
        @Is_Master_Account = CASE WHEN ma.Customer_Id = c.Customer_Id AND c.Master_Account_Id <> 1 THEN 1 ELSE 0 END
    FROM AR_Customer c INNER JOIN AR_Master_Account ma ON ma.Master_Account_Id = c.Master_Account_Id
    WHERE c.Customer_Id = @Customer_id
    SELECT @First_name = First_Name, @Last_name = Last_Name, @Phone = Phone, @E_Mail = E_Mail,
        @Full_name = LTRIM(ISNULL(First_Name, '') + ' ' + ISNULL(Last_Name, '')), @Invoice_Contact = Invoice_Contact
    FROM AR_Customer_Contact WHERE Customer_Contact_Id = @customer_contact_id
    UPDATE WS_Account SET Last_Login = GETDATE() WHERE Account_Id = @Account_id
    SET @Validate_Code = 0
    RETURN 0
END
GO

-- Stores a new salt and hash as the account's only active password (9 SWSCore WsAccount.AddPassword).
-- Returns 1 when the account is missing, or inactive while an active one is required.
CREATE PROCEDURE WS_Account_Password_Add @Account_Id int, @Salt nvarchar(128), @Hash nvarchar(128), @Must_Be_Active bit = 0
AS
BEGIN
    SET NOCOUNT ON
    IF NOT EXISTS (SELECT 1 FROM WS_Account WHERE Account_Id = @Account_Id AND (@Must_Be_Active = 0 OR Inactive <> 'Y'))
        RETURN 1
    BEGIN TRANSACTION
    UPDATE WS_Account_Password SET Is_Active = 'N' WHERE Account_Id = @Account_Id
    INSERT INTO WS_Account_Password (Account_Id, Salt, Hash, Is_Active, Date_Created) VALUES (@Account_Id, @Salt, @Hash, 'Y', GETDATE())
    COMMIT TRANSACTION
    RETURN 0
END
GO
