-- Stand-in for SQL Server: the master database's stored procedures that MelneRex OP_Login calls, in T-SQL,
-- run by the stand-in's interpreter. Each is written from what its caller passes and reads back.

-- The desktop user's active salt and hash, newest first.
CREATE PROCEDURE User_Password_Lookup @user_code nvarchar(20)
AS
    SELECT u.User_Id, p.Password_Id, p.Salt, p.Hash
    FROM Users u INNER JOIN User_Password p ON p.User_Id = u.User_Id
    WHERE u.User_Code = @user_code AND p.Is_Active = 'Y'
    ORDER BY p.Password_Id DESC
GO

-- Status 'Y' when the password is still the user's active, unexpired one and the user is active, else 'N';
-- days_left counts the days until the password expires.
CREATE PROCEDURE User_Password_Verify @password_id int, @hash nvarchar(128), @status varchar(1) OUTPUT, @days_left int OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    SET @status = 'N'
    SELECT @days_left = DATEDIFF(day, GETDATE(), p.Date_Expires),
        @status = CASE WHEN p.Is_Active = 'Y' AND u.Inactive <> 'Y' AND p.Date_Expires > GETDATE() THEN 'Y' ELSE 'N' END
    FROM User_Password p INNER JOIN Users u ON u.User_Id = p.User_Id
    WHERE p.Password_Id = @password_id AND p.Hash = @hash
END
GO
