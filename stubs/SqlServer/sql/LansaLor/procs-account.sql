-- Stand-in for SQL Server: the stored procedure of web-account registration and customer linking, in T-SQL,
-- run by the stand-in's interpreter; written from what its callers pass and read back.

-- Registers a contact for a customer (LansaLor NewUser, home/customer_add) once the customer number and its
-- registration code match: the contact goes on the customer's bill-to and on all its sites when asked, and
-- with an account name a web account (Inactive as passed) is made for it and linked to the customer.
-- @ErrCode is 'OK' or why nothing was added; the ids of what was added come back.
CREATE PROCEDURE WS_Account_Register @customer_number varchar(15), @registration_code varchar(20), @billing_zip_code varchar(10),
    @inactive varchar(1), @account_name varchar(256), @contact_name varchar(100), @title varchar(50), @phone varchar(12),
    @extension varchar(10), @fax varchar(12), @email varchar(50), @pager varchar(12), @all_sites varchar(1), @salutation varchar(10),
    @first_name varchar(50), @middle varchar(50), @last_name varchar(50), @suffix varchar(10), @mobile varchar(12),
    @collection_contact varchar(1), @invoice_contact varchar(1), @Notes varchar(500), @AddToBillContacts bit, @AddToAllSites bit,
    @Contact_Id int OUTPUT, @Bill_Contact_Id int OUTPUT, @Account_Id int OUTPUT, @ErrCode varchar(50) OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Customer_Id int, @Code varchar(20), @Cancelled varchar(1), @Bill_Id int
    SET @Contact_Id = 0
    SET @Bill_Contact_Id = 0
    SET @Account_Id = 0
    IF ISNULL(@customer_number, '') = '' BEGIN SET @ErrCode = 'NoCustomerNumber' RETURN 0 END
    IF ISNULL(@registration_code, '') = '' BEGIN SET @ErrCode = 'NoRegistrationCode' RETURN 0 END
    SELECT @Customer_Id = Customer_Id, @Code = Registration_Code, @Cancelled = Inactive FROM AR_Customer WHERE Customer_Number = @customer_number
    IF @Customer_Id IS NULL BEGIN SET @ErrCode = 'CustomerNotFound' RETURN 0 END
    IF ISNULL(@Code, '') <> @registration_code BEGIN SET @ErrCode = 'RegistrationCodeMismatch' RETURN 0 END
    IF @Cancelled = 'Y' BEGIN SET @ErrCode = 'CustomerCancelled' RETURN 0 END
    IF ISNULL(@account_name, '') <> '' AND EXISTS (SELECT 1 FROM WS_Account WHERE Account_Name = @account_name)
    BEGIN SET @ErrCode = 'AcctExists' RETURN 0 END

    BEGIN TRANSACTION
    INSERT INTO AR_Customer_Contact (Customer_Id, Contact_Name, Title, First_Name, Last_Name, Phone, Extension, Fax, Pager, Mobile, E_Mail,
        Invoice_Contact, Collection_Contact, Notes)
    VALUES (@Customer_Id, @contact_name, @title, @first_name, @last_name, @phone, @extension, @fax, @pager, @mobile, @email,
        @invoice_contact, @collection_contact, @Notes)
    SET @Contact_Id = SCOPE_IDENTITY()
    IF @AddToBillContacts = 1
    BEGIN
        SELECT TOP 1 @Bill_Id = Customer_Bill_Id FROM AR_Customer_Bill WHERE Customer_Id = @Customer_Id AND Inactive <> 'Y'
            ORDER BY Is_Primary DESC, Customer_Bill_Id
        IF @Bill_Id IS NOT NULL
        BEGIN
            INSERT INTO AR_Bill_Contact (Bill_Id, Contact_Id) VALUES (@Bill_Id, @Contact_Id)
            SET @Bill_Contact_Id = SCOPE_IDENTITY()
        END
    END
    IF @AddToAllSites = 1
        INSERT INTO AR_Site_Contact (Site_Id, Contact_Id)
        SELECT Customer_Site_Id, @Contact_Id FROM AR_Customer_Site WHERE Customer_Id = @Customer_Id AND Inactive <> 'Y'
    IF ISNULL(@account_name, '') <> ''
    BEGIN
        INSERT INTO WS_Account (Account_Name, Customer_Id, Customer_Contact_Id, Inactive) VALUES (@account_name, @Customer_Id, @Contact_Id, @inactive)
        SET @Account_Id = SCOPE_IDENTITY()
        INSERT INTO WS_CustomerList (Account_Id, Customer_Id, Customer_Contact_Id) VALUES (@Account_Id, @Customer_Id, @Contact_Id)
    END
    COMMIT TRANSACTION
    SET @ErrCode = 'OK'
    RETURN 0
END
GO
