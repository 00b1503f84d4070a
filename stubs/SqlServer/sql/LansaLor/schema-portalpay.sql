-- Stand-in for SQL Server: what the portal's payment pages read beyond the payment tables (schema-payments.sql):
-- the database version and the setup row of the merchant table (SWSBill/ACHManager), and the print flag of stored
-- cards and bank accounts (SWSBill/CreditCard, CustomerBank).
CREATE TABLE SS_Version (Version varchar(20));
ALTER TABLE AR_ACH_Direct ADD COLUMN IF NOT EXISTS Setup_Id integer DEFAULT 1;
ALTER TABLE AR_Customer_CC ADD COLUMN IF NOT EXISTS Print_Cycle_Invoices varchar(1) DEFAULT 'N';
ALTER TABLE AR_Customer_Bank ADD COLUMN IF NOT EXISTS Print_Cycle_Invoices varchar(1) DEFAULT 'N';
-- The invoice that a payment is for is read with its service ticket (SWSBill/Invoices.FetchInvoice).
ALTER TABLE AR_Invoice ADD COLUMN IF NOT EXISTS Service_Ticket_Id integer DEFAULT 1;
