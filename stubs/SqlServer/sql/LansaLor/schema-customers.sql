-- Stand-in for SQL Server: the customer pages' columns (home/customer_manage and the queries of SWSCore/SWSSrv
-- name the site contact's contact as AR_Site_Contact.Contact_Id).
ALTER TABLE AR_Site_Contact ADD COLUMN IF NOT EXISTS Contact_Id integer;
