-- Stand-in for SQL Server: the documents database's procedures for service ticket documents.

-- Stores one uploaded document of a service ticket and returns its new id, as a row and in @document_id
-- (doc.cs DocumentDAL.Insert reads the row).
CREATE PROCEDURE Service_Document_ADD @company_id int, @service_ticket_id int, @security_level int, @file_name varchar(255),
    @file_size int, @upload_date datetime, @document_ext varchar(25), @user_code varchar(25), @user_description varchar(50),
    @reference1 varchar(50), @reference2 varchar(50), @reference3 varchar(50), @file_data varbinary(max), @document_id int OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO SV_Service_Ticket_Documents (QualelixCompany_Id, Service_Ticket_Id, Security_Level, FileName, FileSize, FileData,
        Document_Ext, UploadDate, UserCode, UserDescription, Reference_1, Reference_2, Reference_3)
    VALUES (@company_id, @service_ticket_id, @security_level, @file_name, @file_size, @file_data, @document_ext, @upload_date,
        @user_code, @user_description, ISNULL(@reference1, ''), ISNULL(@reference2, ''), ISNULL(@reference3, ''))
    SELECT @document_id = MAX(Document_Id) FROM SV_Service_Ticket_Documents WHERE Service_Ticket_Id = @service_ticket_id
    SELECT @document_id AS Document_Id
END
GO
