-- Stand-in for SQL Server: the company database's service ticket procedures (SWSSrv ServiceModule.CreateTicket,
-- FieldNotes.Append), written from what their callers pass and read back.

-- The next free ticket number, in @ticket.
CREATE PROCEDURE Service_Ticket_NEXT @ticket int OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    SELECT @ticket = ISNULL(MAX(Ticket_Number), 0) + 1 FROM SV_Service_Ticket
END
GO

-- Adds a service ticket. Codes (customer number, problem, priority, resolution, service company) are looked up
-- to their ids; an unknown code or tech gets the "none" row 1. The new row's id comes back in @service_ticket_id.
-- The charges, rates and billing fields the portal sends are accepted; the stand-in's table keeps only what the portal reads.
CREATE PROCEDURE Service_Ticket_ADD @ticket_number int, @customer_number varchar(15), @customer_site_id int, @customer_system_id int,
    @multiple_systems varchar(1), @creation_date datetime, @requested_by varchar(50), @phone_number varchar(20), @problem_code varchar(10),
    @sub_problem_code varchar(10), @scheduled_for datetime, @service_tech_id int, @estimated_length int, @resolution_code varchar(10),
    @billable varchar(1), @billed varchar(1), @equipment_charge varchar(20), @labor_charge varchar(20), @other_charge varchar(20),
    @totaltax varchar(20), @customercomments varchar(max), @regular_hours varchar(20), @overtime_hours varchar(20), @holiday_hours varchar(20),
    @trip_charge money, @invoice_number varchar(15), @ticket_status varchar(2), @regular_rate varchar(20), @overtime_rate varchar(20),
    @holiday_rate varchar(20), @bypass_warranty varchar(1), @bypass_svclevel varchar(1), @isinspection varchar(1), @closed_date datetime,
    @manual_labor varchar(1), @service_company varchar(10), @priority varchar(10), @category_code varchar(10), @expertise int,
    @entered_by varchar(50), @invoice_contact varchar(50), @service_level varchar(10), @usercode varchar(50), @ponumber varchar(25),
    @routecode varchar(10), @subcustsiteid varchar(10), @customer_cc_id varchar(10), @customer_bank_id varchar(10), @auto_notify varchar(256),
    @cust_bill_id int, @cust_contact_id int, @phone_number_ext varchar(10), @inspection_id int, @service_coordinator_employee_id int,
    @bypass_ticketservicecompany varchar(1), @service_ticket_id int OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO SV_Service_Ticket (Ticket_Number, Ticket_Status, Customer_Id, Customer_Site_Id, Customer_System_Id, Problem_Id, Priority_Id,
        Resolution_Id, Creation_Date, Scheduled_For, ClosedDate, Requested_By, Requested_By_Phone, CustomerComments, Service_Company_Id,
        Last_Service_Tech_Id)
    SELECT @ticket_number, @ticket_status, cu.Customer_Id, @customer_site_id, @customer_system_id,
        ISNULL((SELECT MIN(Problem_Id) FROM SV_Problem WHERE Problem_Code = @problem_code), 1),
        ISNULL((SELECT MIN(Priority_Id) FROM SS_Priority WHERE Priority_Code = @priority), 1),
        ISNULL((SELECT MIN(Resolution_Id) FROM SV_Resolution WHERE Resolution_Code = @resolution_code), 1),
        @creation_date, @scheduled_for, @closed_date, @requested_by, @phone_number, @customercomments,
        ISNULL((SELECT MIN(Service_Company_Id) FROM SV_Service_Company WHERE Service_Company_Code = @service_company), 1),
        ISNULL((SELECT MIN(Service_Tech_Id) FROM SV_Service_Tech WHERE Service_Tech_Id = @service_tech_id), 1)
    FROM AR_Customer cu WHERE cu.Customer_Number = @customer_number
    SELECT @service_ticket_id = Service_Ticket_Id FROM SV_Service_Ticket WHERE Ticket_Number = @ticket_number
END
GO

-- Adds a note to the ticket with this number; its id comes back in @noteid.
CREATE PROCEDURE Service_Ticket_Note_Add @svc_tkt_number int, @note varchar(max), @access_lvl int, @usercode varchar(50),
    @entered_date datetime, @edit_usercode varchar(50), @edit_date datetime, @is_resolution varchar(1), @noteid int OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO SV_Service_Ticket_Notes (Service_Ticket_Id, Notes, Access_Level, UserCode, Entered_Date, Edit_UserCode, Edit_Date, Is_Resolution)
    SELECT Service_Ticket_Id, @note, @access_lvl, @usercode, @entered_date, @edit_usercode, @edit_date, @is_resolution
    FROM SV_Service_Ticket WHERE Ticket_Number = @svc_tkt_number
    SELECT @noteid = MAX(Service_Ticket_Notes_Id) FROM SV_Service_Ticket_Notes
END
GO
