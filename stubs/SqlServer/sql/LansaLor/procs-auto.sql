-- Stand-in for SQL Server: the company database's procedures that PaymentProcessing's background EFT processes (AutoProcesses)
-- call, in T-SQL, run by the stand-in's interpreter; each written from what its callers pass and read back.
-- The transaction list, reconciliation timings and automation settings they read are procs-office.sql's.

-- The gateway's settlement news for the transaction of this reference: its new status, message and settlement
-- response code (kept as its second response); a settled one takes the settlement date.
CREATE PROCEDURE SEFT_ACH_UpdateSettlementResponse @trans_reference varchar(60), @trans_status varchar(20), @trans_message varchar(255) = '',
    @settledDate datetime, @responseCode varchar(10) = ''
AS
    UPDATE AR_ACH SET Trans_Status = @trans_status, Trans_Message = ISNULL(@trans_message, ''),
        SettledDate = CASE WHEN @trans_status = 'SETTLED' THEN @settledDate ELSE SettledDate END,
        Second_Response_Code = ISNULL(@responseCode, ''), Second_Response_Date = @settledDate
    WHERE Trans_Reference = @trans_reference AND ACH_Id > 1
GO

CREATE PROCEDURE SEFT_Service_Log_Add @Description nvarchar(4000), @IsError bit = 0, @CreatedOn datetime = NULL, @Exception nvarchar(4000) = NULL
AS
    INSERT INTO SEFT_Service_Log (Description, IsError, CreatedOn, Exception) VALUES (@Description, @IsError, ISNULL(@CreatedOn, GETDATE()), @Exception)
GO
